/*
 * Decodes a raw telemetry byte block field by field, following the layout from
 * ByteField.GetDefinition, into a name-to-value dictionary held by TelemetryReport. Bytes are
 * consumed from the front in definition order. If the remaining data is shorter than the next
 * field, all of it is kept as unparsed and parsing stops; otherwise bytes left after the last
 * field are read as UTF-8 metadata text. GetField reads values back and tells a missing key apart
 * from a wrong type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ZenvoVo.Platinum.Protocol
{
    using System;

    /// <summary>
    /// GetField sets at most one of KeyError and TypeError; Value is meaningful only when both are
    /// false.
    /// </summary>
    public class FieldResult<T>
    {
        public bool KeyError { get; set; }
        public bool TypeError { get; set; }
        public T Value { get; set; }
    }


    public class TelemetryReport : Core.IParseable
    {
        public IReadOnlyDictionary<string, object> TelemetryData { get; init; }
        public IEnumerable<byte> UnparsedData { get; init; }
        public string TelemetryMetaJson { get; init; }
        
        public FieldResult<T> GetField<T>(string name)
        {
            if (!TelemetryData.ContainsKey(name)) return new FieldResult<T> { KeyError = true };
            object value = TelemetryData[name];
            // A null stored value fails this pattern and reports TypeError. A boxed uint requested
            // as int also fails, because the type must match exactly.
            if (value is not T result) return new FieldResult<T> { TypeError = true };
            return new FieldResult<T> { Value = result };
        }
        
        public void PrettyPrint()
        {
            foreach ((string key, object value) in TelemetryData)
            {
                // Lists from ParseMany print one item per line. A string does not match here,
                // since it is an IEnumerable<char>, not an IEnumerable<object>.
                if (value is IEnumerable<object> enumerable)
                {
                    Console.WriteLine($"{key}:");
                    foreach (object item in enumerable)
                    {
                        Console.WriteLine($"  {item}");
                    }
                    continue;
                }
                Console.WriteLine($"{key}: {value}");
            }
            Console.WriteLine("TelemetryMetaJson: " + TelemetryMetaJson);
            
            Console.WriteLine("--------------------");
            Console.WriteLine($"Unparsed Bytes Count: {UnparsedData.Count()}");
            Console.WriteLine("Unparsed Bytes: " + BitConverter.ToString(UnparsedData.ToArray()));
        }

        public byte[] Serialize()
        {
            throw new NotImplementedException();
        }
    }

    public class TelemetryReportParser : NullableParseableParser<TelemetryReport>
    {
        public override TelemetryReport Parse(byte[] data)
        {
            if(data == null)return null;
            IList<ByteField> fields = ByteField.GetDefinition();
            Dictionary<string, object> telemetryValues = new();
            List<byte> unparsedBytes = [];
            foreach (ByteField field in fields)
            {
                // Example: with 6 bytes left and an 8-byte field next, those 6 bytes go to
                // UnparsedData, data becomes empty, and no metadata is read.
                if (data.Length < field.Size)
                {
                    unparsedBytes.AddRange(data);
                    data = [];
                    break;
                }
                byte[] block = data.Take((int)field.Size).ToArray();
                // Each field type supplies its own decoder; a ByteField subtype not listed here
                // throws and aborts the whole parse.
                telemetryValues[field.Name] = field switch
                {
                    Uint32Field u32 => u32.Parse(block),
                    Uint64Field u64 => u64.Parse(block),
                    BoolField b => b.Parse(block),
                    StatsField s => s.Parse(block),
                    StringField s => s.Parse(block),
                    AcceptanceDataField a => a.ParseMany(block),
                    LifetimeAcceptanceDataField a => a.ParseMany(block),
                    _ => throw new NotImplementedException()
                };
                
                // The remainder is copied into a new array on every step.
                data = data.Skip((int)field.Size).ToArray();
            }
            // trailing data is the meta data, hopefully
            string meta = string.Empty;
            if(data.Any())
                meta = System.Text.Encoding.UTF8.GetString(data);
            return new TelemetryReport
            {
                TelemetryData = telemetryValues,
                UnparsedData = unparsedBytes,
                TelemetryMetaJson = meta
            };
        }
    }
}
