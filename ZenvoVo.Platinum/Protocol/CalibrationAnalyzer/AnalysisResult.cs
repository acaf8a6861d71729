/*
 * Holds the outcome of one calibration check: its CalError entries, their text joined into Error,
 * and the check's group. Passing, ErrorString and ErrorStrings are the factories. IsPassing looks
 * only at whether Errors is empty, so the Error text is for display.
 */
namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AnalysisResult
    {
        public IEnumerable<CalError> Errors { get; private set; } = Array.Empty<CalError>();
        public string Error { get; private set; } = string.Empty;
        public NumericCheck.CalGroup Group { get; set; } 

        /// <summary>
        /// Builds a new instance on each read and leaves Group at its default, Firmware (0).
        /// </summary>
        public static AnalysisResult Passing => new()
        {
            Errors = Enumerable.Empty<CalError>(),
            Error = string.Empty,
        };

        /// <summary>
        /// Unlike ErrorStrings, this leaves Group at its default value.
        /// </summary>
        public static AnalysisResult ErrorString(CalError error)
        {
            var result = new AnalysisResult();
            result.Errors = new[] { error };
            result.Error = error.ToString();
            return result;
        }

        public static AnalysisResult ErrorStrings(CalError[] errors, NumericCheck.CalGroup group)
        {
            var result = new AnalysisResult();
            result.Errors = errors;
            // A null entry yields null here, which string.Join writes as an empty line.
            result.Error = string.Join(Environment.NewLine, errors.Select(e => e?.ToString()));
            result.Group = group;
            return result;
        }

        public bool IsPassing => !this.Errors.Any();
        public override string ToString() => IsPassing ? "Passing" : "Error";
    }
    
    public class CalError
    {
        public string Error { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Message starts on a new line after the bracketed Error text.
        /// </summary>
        public override string ToString() => $"[{this.Error}] \n {this.Message}";
    }
}
