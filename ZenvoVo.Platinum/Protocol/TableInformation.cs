/*
 * Pairs a table name with a Revlev revision and serializes them as a 32-byte name padded with NULs
 * followed by the revision's bytes, the form TableInformationParser reads.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Platinum.Protocol;

public class TableInformation : IParseable
{
    public string Name { get; set; }
    public Revlev FileRevision { get; set; }

    public byte[] Serialize()
    {
        if (this.Name == null || this.FileRevision == null)
        {
            // If either part is missing, 40 zero bytes stand in for the whole record.
            return new byte[32 + 8];
        }

        return StringExtensions
            .ToByteArray(this.Name.PadRight(32, '\0'), ByteConversionTypes.ExactSize)
            .Concat(this.FileRevision.Serialize());
    }

    public override string ToString()
    {
        return $"{nameof(Name)}={Name}, {nameof(FileRevision)}={FileRevision}";
    }
}
