/*
 * Reverses DataCollectionConfig.Serialize by mapping a 3-byte buffer to the three flags in order;
 * null or any other length gives null.
 */
namespace ZenvoVo.Platinum.Protocol
{
    public class DataCollectionConfigParser : NullableParseableParser<DataCollectionConfig>
    {
        public override DataCollectionConfig Parse(byte[] data)
        {
            if (data == null || data.Length != 3)
            {
                return null;
            }
            // Only a byte equal to 1 counts as true, so 2 or 0xFF reads as false.
            return new DataCollectionConfig
            {
                Enabled = data[0] == 1,
                ForceInsert = data[1] == 1,
                RejectAfterScan = data[2] == 1,
            };
        }
    }
}
