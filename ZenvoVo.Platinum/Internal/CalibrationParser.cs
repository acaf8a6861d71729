using ZenvoVo.Platinum.Internal.Ini;

namespace ZenvoVo.Platinum.Internal;

public sealed class CalibrationParser : BaseIniParser
{
    /// <summary>
    /// Translations match the whole value exactly and case-sensitively.
    /// </summary>
    public CalibrationParser()
    {
        // 'fail' and 'pass' go directly to false or true.
        AddValueTranslation("fail", "false");
        AddValueTranslation("pass", "true");
    }
}
