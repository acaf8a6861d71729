/*
 * Accepts a revision string only if it is exactly one character from A to Z; otherwise it returns
 * one CalError naming the field.
 */
namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
{
    public class PcbRevisionCheck : IAnalysisCheck
    {
        private readonly string _fieldName;
        private readonly string _rev;
        public PcbRevisionCheck(string fieldName, string rev, NumericCheck.CalGroup group)
        {
            _fieldName = fieldName;
            _rev = rev;
            Group = group;
        }

        public AnalysisResult Evaluate()
        {
            // TryParse fails on null, empty or multi-character input such as "AB"; lowercase "a"
            // parses but fails the range test.
            if(!char.TryParse(_rev, out char mcuVal) || mcuVal is < 'A' or > 'Z')
                return AnalysisResult.ErrorStrings(new []
                {
                    new CalError
                    {
                        Error = $"Invalid {_fieldName}",
                        Message = $"{_rev}. Revision must be character in [A-Z]."
                    }
                }, Group);
            return AnalysisResult.Passing;
        }

        public NumericCheck.CalGroup Group { get; }
    }
}
