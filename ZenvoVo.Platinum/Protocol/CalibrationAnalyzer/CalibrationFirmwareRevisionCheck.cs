/*
 * Warns when the device firmware revision is missing or older than the revision the calibration
 * checks expect, comparing the two through Revlev.From. An equal or newer revision passes.
 */
namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
{
    public class CalibrationFirmwareRevisionCheck : IAnalysisCheck
    {
        private string _targetRevision;
        private string _requiredRevision;
        public CalibrationFirmwareRevisionCheck(string targetRevision, string requiredRevision)
        {
            _targetRevision = targetRevision;
            _requiredRevision = requiredRevision;
        }

        public AnalysisResult Evaluate()
        {
            // An empty target short-circuits before Revlev.From, so only a non-empty target is
            // ever parsed.
            if (string.IsNullOrEmpty(_targetRevision) || (Revlev.From(_targetRevision) < Revlev.From(_requiredRevision)))
            {
                return AnalysisResult.ErrorStrings(new[]
                {
                    new CalError
                    {
                        Error = "Warning",
                        Message =
                            $"Current firmware revision does not match firmware revision required for latest calibration checks ({_requiredRevision}). Upgrade to latest firmware for the most accurate calibration results."
                    }
                }, Group);   
            }
            return AnalysisResult.Passing;
        }

        /// <summary>
        /// Not set in the constructor, so findings carry the default value, Firmware.
        /// </summary>
        public NumericCheck.CalGroup Group { get; }
    }
}
