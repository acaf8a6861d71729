/*
 * Scores a parsed CalProfile by walking its IR, Red and UV curve sets in that order. Each curve
 * goes through EvaluatePgaOut, and each wavelength's per-curve minima and maxima go through
 * IsDataRangeWithPercent. Every finding is collected as a text line, logged, and then wrapped as
 * CalError entries. IsPassingMonotonicCheck is reset at the start of Evaluate and narrowed by each
 * EvaluatePgaOut call, so it is only meaningful after Evaluate returns.
 */
namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using ZenvoVo.Core;
    using ZenvoVo.Core.Logging;

    /// <summary>
    /// Checks IR, Red and UV curves. Each 256-point PGA curve must not drop within any 64-point
    /// section and must start at 10 or more and end at 4000 or less. The five curves of a
    /// wavelength must also have similar minima and maxima. Findings are logged and returned.
    /// </summary>
    public class CalProfileCheck : IAnalysisCheck
    {
        /// <summary>
        /// May be null; Evaluate then returns a parsing error instead of reading the curves.
        /// </summary>
        private readonly CalProfile _profile;
        private readonly ILog _logger = LogProvider.For<CalProfileCheck>();
        
        public NumericCheck.CalGroup Group { get; } = NumericCheck.CalGroup.CalProfile;


        /// <summary>
        /// Indexed by wavelength position, so its order must match the waves array built in
        /// Evaluate.
        /// </summary>
        private readonly string[] _wavelengthNames = ["IR", "Red", "UV"];

        public CalProfileCheck(CalProfile profile)
        {
            _profile = profile;
        }

        public bool IsPassingMonotonicCheck { get; private set; }
        public AnalysisResult Evaluate()
        {
            if (_profile == null) return AnalysisResult.ErrorStrings([
                new CalError()
                {
                    Error = "Parsing Error",
                    Message = "Cal Profile failed to parse, cannot evaluate for quality"
                }   
            ], Group);

            ushort[][][] waves =
                [
                    _profile.IrData,
                    _profile.RedData,
                    _profile.UvData
                ];
            List<string> errors = new(24);
            IsPassingMonotonicCheck = true;
            foreach ((ushort[][] data, int wIndex) in waves.Select((data, index) => (data, index)))
            {
                // Each wavelength may hold at most AfeSensorCount curves, since pIndex indexes
                // these arrays.
                ushort[] mins = new ushort[CalProfile.AfeSensorCount];
                ushort[] maxs = new ushort[CalProfile.AfeSensorCount];
                foreach ((ushort[] pga, int pIndex) in data.Select((data, index) => (data, index)))
                {
                    IEnumerable<string> pgaErrors = EvaluatePgaOut((pga, pIndex), wIndex);
                    errors.AddRange(pgaErrors);
                    
                    mins[pIndex] = pga.Min();
                    maxs[pIndex] = pga.Max();
                }

                // The limit 1.0 means the largest minimum must stay under twice the smallest. For
                // minima 100,150,120 the spread is 50/100 = 0.5, which passes.
                if (!IsDataRangeWithPercent(mins, 1.0f, out float minRangePercent))
                {
                    errors.Add($"{_wavelengthNames[wIndex]} minimum range is too large: " +
                               $"range({string.Join(",", mins.Select(x => $"{x}"))}) |" +
                               $" {minRangePercent * 100:F1}% > {100:F1}%");
                }
                if(!IsDataRangeWithPercent(maxs, 1.0f, out float maxRangePercent))
                {
                    errors.Add($"{_wavelengthNames[wIndex]} maximum range is too large: " +
                                  $"range({string.Join(",", maxs.Select(x => $"{x}"))}) |" +
                                  $" {maxRangePercent * 100:F1}% > {100:F1}%");
                }
            }
            // log the number of errors found, then each error
            _logger.Info($"CalProfileCheck found {errors.Count} errors");
            foreach (string error in errors)
            {
                _logger.Error(error);
            }
            
            
            // The passing result keeps the default Group rather than CalProfile.
            return errors.Count == 0
                ? AnalysisResult.Passing
                : AnalysisResult.ErrorStrings(errors.Select(e => new CalError { Error = "Cal Profile", Message = e }).ToArray(), Group);
        }

        /// <summary>
        /// each 64 entry section of a pga sequence must not decrease
        /// pga must go from a min of at least 10 to a max of no more than 4000
        /// </summary>
        private IEnumerable<string> EvaluatePgaOut((ushort[] data, int index) pgaOut, int waveIndex)
        {
            // check each section for monotonicity, then for range
            List<string> errors = new(15);
            var (pga, pgaIndex) = pgaOut;
            // A curve that is null or not exactly SampleCount long skips every other check and
            // yields this single message.
            if (pga == null || pga.Length != CalProfile.SampleCount) return new[] { "PGA is null or empty" };

            const ushort MinimumPGAValue = 10;
            const ushort MaximumPGAValue = 4000;

            // Each chunk from Split is checked on its own, because previousValue restarts at the
            // chunk's first element.
            foreach ((ushort[] data, int sectionIndex) in pga.Split<ushort>(64).Select((data, index) => (data, index)))
            {
                var previousValue = data[0];
                // Because index counts from the chunk's second element, a drop at chunk position 5
                // is reported as index 4, relative to its section and not to the whole curve.
                foreach ((ushort value, int index) in data.Skip(1).Select((value, index) => (value, index)))
                {
                    if (value < previousValue)
                    {
                        errors.Add($"{_wavelengthNames[waveIndex]}{pgaIndex} " +
                                   $"Non-monotonic: {value} < {previousValue} " +
                                   $"at index {index} in section {sectionIndex}");
                    }

                    previousValue = value;
                }
            }

            // Taken before the range lines are added, so only monotonic findings affect the flag.
            // The &= keeps a failure from one curve from being undone by later curves.
            IsPassingMonotonicCheck &= errors.Count == 0;
            
            var sb = new StringBuilder(1024);
            // Only the first and last samples are compared to the limits, not the curve's smallest
            // and largest values.
            if (pga[0] < MinimumPGAValue)
            {
                sb.AppendLine($"Minimum value is too small: {pga[0]} < {MinimumPGAValue}");
            }

            if (pga[pga.Length - 1] > MaximumPGAValue)
            {
                sb.AppendLine($"Maximum value is too large: {pga[255]} > {MaximumPGAValue}");
            }

            // Both range findings, when present, go into one multi-line entry.
            string sbEvaluation = sb.ToString();
            if(!string.IsNullOrEmpty(sbEvaluation))
                errors.Add(sbEvaluation);
            
            return errors;
        }


        /// <summary>
        /// Spread is (max − min) / min and must be strictly below limit. With limit 1.0, values 100
        /// and 199 pass at 0.99 while 100 and 200 fail at 1.0. A zero minimum fails with actual
        /// left at 0.
        /// </summary>
        private static bool IsDataRangeWithPercent(ushort[] data, float limit, out float actual)
        {
            actual = 0;
            ushort min = data.Min();
            // we don't want to divide by 0
            if (min == 0) return false;
            ushort max = data.Max();
            actual = (float)(max - min) / min;
            return actual < limit;
        }

    }
}
