using Newtonsoft.Json;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol
{
    /// <summary>
    /// One 76-byte record: error total, 17 sensor errors and the label, each an int32 (4 + 68 + 4).
    /// </summary>
    public class LabelDetail
    {
        /// <summary>
        /// The number of bytes per label
        /// </summary>
        public const int ExpectedSizeBytesPerLabel = 76;

        /// <summary>
        /// The maximum number of sensors.
        /// </summary>
        public const int MaxSensorCount = 17;

        public int ErrorTotal { get; set; }

        public List<int> SensorErrors { get; set; }

        public int Label { get; set; }
    }

    public class ErrorDetail : IParseable
    {
        public List<LabelDetail> Details { get; set; } = new List<LabelDetail>();

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
