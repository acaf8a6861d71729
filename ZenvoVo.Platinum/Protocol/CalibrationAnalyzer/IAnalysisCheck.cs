/*
 * A check, grouped by NumericCheck.CalGroup, whose Evaluate call returns an AnalysisResult.
 */
namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
    {
    public interface IAnalysisCheck
        {
        AnalysisResult Evaluate();

        NumericCheck.CalGroup Group { get; }
        }
    }
