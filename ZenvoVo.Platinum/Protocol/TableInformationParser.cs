/*
 * Reads a 40-byte table record. The first 32 bytes become a printable name, and the last 8 go to
 * the Revlev parser obtained from ParserFactory. Null or any other length gives null.
 */
using System.IO;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Protocol;

public class TableInformationParser : NullableParseableParser<TableInformation>
{
    public override TableInformation Parse(byte[] data)
    {
        if (data == null || data.Length != 40)
        {
            return null;
        }

        var reader = new BinaryReader(new MemoryStream(data));

        var nameData = reader.ReadBytes(32);
        var revlevData = reader.ReadBytes(8);

        var name = nameData.GetPrintableString();
        var revlev = ParserFactory.Instance.Create<Revlev>().Parse(revlevData);

        return new TableInformation
        {
            Name = name,
            FileRevision = revlev
        };
    }
}
