/*
 * Three boolean settings that Serialize packs into three bytes, one per flag in declaration order,
 * each 1 for true and 0 for false.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol
{
    public class DataCollectionConfig : IParseable
    {
        public bool Enabled { get; set; }

        public bool ForceInsert { get; set; }

        public bool RejectAfterScan { get; set; }

        public byte[] Serialize()
        {
            return new byte[]
            {
                (byte)(Enabled ? 1 : 0),
                (byte)(ForceInsert ? 1 : 0),
                (byte)(RejectAfterScan ? 1 : 0),
            };
        }
    }
}
