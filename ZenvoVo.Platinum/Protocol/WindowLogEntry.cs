/*
 * Pairs a tach reading with a bill presence state; Newtonsoft.Json writes the state by enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenvoVo.Platinum.Protocol
{
    public class WindowLogEntry
    {
        public int Tach { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public BillPresenceState State { get; set; }
    }
}
