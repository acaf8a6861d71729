/*
 * Plain result types decoded from a 182-byte device record. ClfResult carries the label, group,
 * value, error totals, per-sensor errors, limit and orientation, and it nests a RejectorResult
 * that holds a list of rejector type and error pairs. ToString renders the whole tree as JSON
 * through Newtonsoft.
 */
using Newtonsoft.Json;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Configuration;

namespace ZenvoVo.Platinum.Protocol
{
    public class RejectorErrorResult
    {
        public RejectorType Type { get; set; }

        public int Error { get; set; }
    }

    public class RejectorResult
    {
        public bool IsValid { get; set; }

        public int TotalRejectors { get; set; }

        public int RejectorsFailed { get; set; }

        /// <summary>
        /// Raw 32-bit mask copied unchanged from the record; nothing here maps its bits to entries
        /// in Errors.
        /// </summary>
        public uint FailedMask { get; set; }

        public List<RejectorErrorResult> Errors { get; set; }
    }

    public class ClfResult : IParseable
    {
        /// <summary>
        /// The packet size of ClfResult
        /// </summary>
        public const int ExpectedSizeBytes = 182;

        /// <summary>
        /// The maximum number of sensors.
        /// </summary>
        public const int MaxSensorCount = 17;

        /// <summary>
        /// Number of type and error pairs the parser reads, whatever TotalRejectors says.
        /// </summary>
        public const int RejectorMaxErrorLogEntries = 17;

        public bool IsValid { get; set; }

        public short Label { get; set; }

        public short Group { get; set; }

        public int Value { get; set; }

        public int Error { get; set; }

        /// <summary>
        /// The parser fills this with exactly MaxSensorCount entries.
        /// </summary>
        public List<int> SensorErrors { get; set; }

        public int Limit { get; set; }

        public PlatinumEnabledDirections Orientation { get; set; }

        public RejectorResult RejectorResult { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
