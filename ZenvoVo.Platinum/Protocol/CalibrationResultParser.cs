using System.Text;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class CalibrationResultParser : NullableParseableParser<CalibrationResult>
{
    public override CalibrationResult? Parse(byte[]? data)
    {
        // Every carriage return gets a line feed added after it. Null data passes null to
        // CalibrationResult.Parse.
        return CalibrationResult.Parse(data?.GetString()?.Replace("\r", "\r\n"));
    }
}
