/*
 * Decodes FirmwareInfo from one of two layouts, told apart only by length. In the 58-byte layout
 * the revision level is an 8-byte block handed to the Revlev parser from ParserFactory. In the
 * 74-byte layout it is 24 bytes of text. Both layouts continue with a 16-bit model, a 16-byte ISO
 * field and a 32-byte statistics field.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using System.IO;

namespace ZenvoVo.Platinum.Protocol
{
    /// <summary>
    /// The firmware information parser.
    /// </summary>
    public class FirmwareInfoParser : NullableParseableParser<FirmwareInfo>
    {
        public override FirmwareInfo Parse(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            // Any length other than 58 or 74 returns null.
            if ((data.Length != FirmwareInfo.LegacySerializedSize)
                && (data.Length != FirmwareInfo.SerializedSize))
            {
                return null;
            }

            using (var ms = new MemoryStream(data))
            using (var reader = new BinaryReader(ms))
            {
                Revlev revlevInfo;
                if (data.Length == FirmwareInfo.LegacySerializedSize)
                {
                    var rawRevlev = reader.ReadBytes(sizeof(ushort) * 4);
                    revlevInfo = ParserFactory.Instance.Create<Revlev>().Parse(rawRevlev);
                }
                else
                {
                    revlevInfo = new Revlev(reader.ReadBytes(FirmwareInfo.RevlevStringLength).GetPrintableString());
                }
                // From here the two layouts match, because in either case the reader now sits just
                // past the revision block.
                var modelNumber = reader.ReadUInt16();
                // The fixed-width text fields go through GetPrintableString, the same conversion
                // used for the 24-byte revision text.
                var iso = reader.ReadBytes(FirmwareInfo.IsoStringLength)
                    .GetPrintableString();
                var statistics = reader.ReadBytes(FirmwareInfo.StatStringLength)
                    .GetPrintableString();

                return new FirmwareInfo()
                {
                    Iso = iso,
                    StatString = statistics,
                    Model = modelNumber,
                    Revlev = revlevInfo
                };
            }
        }
    }
}
