using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Platinum.Protocol
{
    /// <summary>
    /// Two wire sizes exist: 58 bytes with the revision as four ushorts (8 + 2 + 16 + 32), and 74
    /// bytes with a 24-byte revision string (24 + 2 + 16 + 32).
    /// </summary>
    public class FirmwareInfo: IParseable
    {
        /// <summary>
        /// The model code length.
        /// </summary>
        public const int ModelCodeLength = 2;

        /// <summary>
        /// The ISO string length.
        /// </summary>
        public const int IsoStringLength = 16;

        /// <summary>
        /// The statistics string length.
        /// </summary>
        public const int StatStringLength = 32;

        /// <summary>
        /// The revision level string length.
        /// </summary>
        public const int RevlevStringLength = 24;

        /// <summary>
        /// The serialized size when the revision level is encoded as four numbers instead of a string.
        /// </summary>
        public const int LegacySerializedSize = sizeof(ushort) * 4 + ModelCodeLength * sizeof(byte) + IsoStringLength * sizeof(byte) + StatStringLength * sizeof(byte);

        /// <summary>
        /// The serialized size of this structure.
        /// </summary>
        public const int SerializedSize = RevlevStringLength * sizeof(byte) + ModelCodeLength * sizeof(byte) + IsoStringLength * sizeof(byte) + StatStringLength * sizeof(byte);

        /// <summary>
        /// The revision level information.
        /// </summary>

        public Revlev Revlev { get; set; } = new Revlev();

        /// <summary>
        /// The model.
        /// </summary>
        public ushort Model { get; set; }

        /// <summary>
        /// The target regulation model.
        /// </summary>
        public string Iso { get; set; } = string.Empty;

        /// <summary>
        /// The statistics string.
        /// </summary>
        public string StatString { get; set; } = string.Empty;

        public byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                // Which layout results depends on Revlev.Serialize. The remaining fields follow in
                // the order the parser reads them.
                writer.Write(this.Revlev.Serialize());
                writer.Write(Model);
                // PadRight only lengthens, so text longer than the field width is written at full
                // length, not cut.
                writer.Write(Iso.PadRight(IsoStringLength, '\0').ToByteArray());
                writer.Write(StatString.PadRight(StatStringLength, '\0').ToByteArray());
                return ms.ToArray();
            }
        }
    }
}
