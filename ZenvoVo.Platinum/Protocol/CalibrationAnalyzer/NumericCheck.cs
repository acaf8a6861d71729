/*
 * Checks one integer reading against limits set through a fluent chain. Each builder call stores a
 * limit and appends an operation, and Evaluate runs every stored operation in order, turning each
 * violated one into a CalError. The lower and upper limits are single fields, so a later builder
 * call overwrites a limit an earlier call set, while both operations stay in the list. The file
 * also defines the CalGroup tags the other checks use and the Operations codes.
 */
namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class NumericCheck : IAnalysisCheck
    {
        private string _fieldName;
        private int _measuredValue;
        private string _units;
        private int _lowerLimit;
        private int _upperLimit;
        /// <summary>
        /// Holds the value that EQ requires the measured value to match.
        /// </summary>
        private int _notEqualTo;
        /// <summary>
        /// The list's order decides the order of errors in the result.
        /// </summary>
        private IList<Operations> _operations;
        public CalGroup Group { get; }
        public string ErrorMessage = string.Empty;
        /// <summary>
        /// Receives the field name once per failed operation, so a reading that fails two bounds
        /// adds it twice. Entries also persist across Evaluate calls.
        /// </summary>
        public List<string> FailedTests = new();

        public NumericCheck(string fieldName, int measuredValue, string units, CalGroup group)
        {
            if (units == null) units = string.Empty;
            _fieldName = fieldName;
            _measuredValue = measuredValue;
            // A space is prefixed so units append to the number, e.g. "mV" shows as "12 mV".
            _units = units == string.Empty ? units : " " + units;
            this.Group = group;
            _operations = new List<Operations>();
        }

        /// <summary>
        /// GT fails when the measured value is less than or equal to the limit.
        /// </summary>
        public NumericCheck GT(int limit)
        {
            _lowerLimit = limit;
            this._operations.Add(Operations.GT);
            return this;
        }

        public NumericCheck GTEQ(int limit)
        {
            _lowerLimit = limit;
            this._operations.Add(Operations.GTEQ);
            return this;
        }

        public NumericCheck LT(int limit)
        {
            _upperLimit = limit;
            this._operations.Add(Operations.LT);
            return this;
        }

        public NumericCheck LTEQ(int limit)
        {
            _upperLimit = limit;
            this._operations.Add(Operations.LTEQ);
            return this;
        }


        /// <summary>
        /// Clears earlier operations, so EQ discards bounds added before it, but bounds added after
        /// it are still checked.
        /// </summary>
        public NumericCheck EQ(int value)
        {
            _notEqualTo = value;
            this._operations.Clear();
            this._operations.Add(Operations.EQ);
            return this;
        }

        /// <summary>
        /// Example: goal 100 with tolerance 5 accepts 95 through 105 inclusive.
        /// </summary>
        public NumericCheck WithinToleranceInclusive(int goalValue, int tolerance)
        {
            _lowerLimit = goalValue - tolerance;
            _upperLimit = goalValue + tolerance;
            _operations.Add(Operations.LTEQ);
            _operations.Add(Operations.GTEQ);
            return this;
        }

        /// <summary>
        /// Takes the bounds directly, and both are exclusive: min 10 and max 20 accept 11 through
        /// 19.
        /// </summary>
        public NumericCheck WithinToleranceExclusive(int minValue, int maxValue)
        {
            _lowerLimit = minValue;
            _upperLimit = maxValue;
            _operations.Add(Operations.LT);
            _operations.Add(Operations.GT);
            return this;
        }

        /// <summary>
        /// Delta is rounded up. Goal 1000 at 2.5% gives 25, so the range is 975–1025. Goal 10 at 1%
        /// gives ceiling(0.1) = 1, so the range is 9–11.
        /// </summary>
        public NumericCheck WithinToleranceInclusive(int goalValue, double tolerancePercentage)
        {
            int delta = (int)Math.Ceiling(goalValue * (tolerancePercentage / 100.0));
            _lowerLimit = goalValue - delta;
            _upperLimit = goalValue + delta;
            _operations.Add(Operations.LTEQ);
            _operations.Add(Operations.GTEQ);
            return this;
        }

        public AnalysisResult Evaluate()
        {
            // Doubled braces leave a literal {expectation} placeholder, which each case replaces
            // with its own wording.
            string errorMessageBase = $"'{_fieldName}' was out of range, the returned {{expectation}}. The returned value is {_measuredValue}{_units}. ";

            List<CalError> result = new ();
            foreach (var operation in _operations)
            {
                // Message stays null unless a case fails; the check after the switch uses that to
                // detect a failure.
                CalError err = new ();
                switch (operation)
                {
                    case Operations.EQ:
                        if (_measuredValue != _notEqualTo)
                        {
                            err.Error = $"Value Not Equal";
                            err.Message = errorMessageBase.Replace("{expectation}", $"value is not equal to {_notEqualTo}") + " \n";
                        }
                        break;
                    case Operations.GT:
                        if (_measuredValue <= _lowerLimit)
                        {
                            err.Error = $"Value Too Low";
                            err.Message = errorMessageBase.Replace("{expectation}", $"value is lower than the minimum limit of {_lowerLimit}") + " \n";
                        }
                        break;
                    case Operations.LT:
                        if (_measuredValue >= _upperLimit)
                        {
                            err.Error = $"Value Too High";
                            err.Message = errorMessageBase.Replace("{expectation}", $"value is greater than the maximum limit of {_upperLimit}") + " \n";
                        }
                        break;
                    case Operations.GTEQ:
                        if (_measuredValue < _lowerLimit)
                        {
                            err.Error = $"Value Too Low";
                            err.Message = errorMessageBase.Replace("{expectation}", $"value is lower than the minimum limit of {_lowerLimit}") + "  \n";
                        }
                        break;
                    case Operations.LTEQ:
                        if (_measuredValue > _upperLimit)
                        {
                            err.Error = $"Value Too High";
                            err.Message = errorMessageBase.Replace("{expectation}", $"value is greater than the maximum limit of {_upperLimit}") + " \n";
                        }
                        break;
                    // No builder here appends BET, BETI, BETLI or BETRI; they appear only as
                    // results of Reduce.
                    case Operations.BET:
                        if (_measuredValue <= _lowerLimit || _measuredValue >= _upperLimit)
                        {
                            err.Error = _measuredValue <= _lowerLimit ? $"Value Too Low" : $"Value To High";
                            err.Message = errorMessageBase.Replace("{expectation}", $"range is {_lowerLimit} - {_upperLimit}") + "  \n";
                        }
                        break;
                    case Operations.BETI:
                        if (this._measuredValue < this._lowerLimit || this._measuredValue > this._upperLimit)
                        {
                            err.Error = _measuredValue < _lowerLimit ? $"Value Too Low" : $"Value To High";
                            err.Message = errorMessageBase.Replace("{expectation}", $"range is {_lowerLimit} - {_upperLimit}") + "  \n";
                        }
                        break;
                    case Operations.BETLI:
                        if (_measuredValue < _lowerLimit || _measuredValue >= _upperLimit)
                        {
                            err.Error = _measuredValue < _lowerLimit ? $"Value Too Low" : $"Value To High";
                            err.Message = errorMessageBase.Replace("{expectation}", $"range is {_lowerLimit} - {_upperLimit}") + "  \n";
                        }
                        break;
                    case Operations.BETRI:
                        if (_measuredValue <= _lowerLimit || _measuredValue > _upperLimit)
                        {
                            err.Error = _measuredValue <= _lowerLimit ? $"Value Too Low" : $"Value To High";
                            err.Message = errorMessageBase.Replace("{expectation}", $"range is {_lowerLimit} - {_upperLimit}") + " \n";
                        }
                        break;
                    // An integer cast to Operations outside the defined members throws instead of
                    // being skipped.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(operation));
                    case Operations.None:
                        break;
                }

                if (err.Message != null)
                {
                    FailedTests.Add(_fieldName);
                    result.Add(err);
                }
            }

            if (result.Count == 0)
            {
                return AnalysisResult.Passing;
            }
            
            return AnalysisResult.ErrorStrings(result.ToArray(), Group);
        }

        /// <summary>
        /// Looks only at the two most recent operations and maps the pair to one code. The same
        /// operation twice gives that operation, LT with GT gives BET, and LTEQ with GTEQ gives
        /// BETI. A pair with no matching rule, such as EQ with LT, gives None.
        /// </summary>
        private Operations Reduce()
        {
            // LINQ Reverse then Take(2) puts the newest operation first.
            IEnumerable<Operations> ops = this._operations.Reverse().Take(2);
            
            if (!ops.Any()) return Operations.None;
            if (ops.Count() == 1) return ops.First();
            if (ops.First() == ops.Last()) return ops.First();
            if (new[] {Operations.LT, Operations.LTEQ}.All(op => ops.Contains(op)))
            {
                return Operations.LT;
            }
            if (new[] { Operations.GT, Operations.GTEQ }.All(op => ops.Contains(op)))
            {
                return Operations.GT;
            }
            if (new[] { Operations.LT, Operations.GT }.All(op => ops.Contains(op)))
            {
                return Operations.BET;
            }
            if (new[] { Operations.LTEQ, Operations.GT }.All(op => ops.Contains(op))) 
            {
                return Operations.BETLI;
            }
            if (new[] { Operations.LT, Operations.GTEQ }.All(op => ops.Contains(op)))
            {
                return Operations.BETRI;
            }
            if (new[] { Operations.LTEQ, Operations.GTEQ }.All(op => ops.Contains(op)))
            {
                return Operations.BETI;
            }
            return Operations.None;
        }

        /// <summary>
        /// Values are fixed explicitly, so reordering members keeps their numbers; 0 (Firmware) is
        /// what an unset group reads as.
        /// </summary>
        public enum CalGroup
        {
            Firmware = 0,
            CalProfile = 1,
            Voltage = 2,
            MCU = 3,
            OAS = 4,
            Punch = 5,
            Cashbox = 6,
            Lever = 7,
            PCB = 8,
            AFE = 9,
            CCS = 10,
            Barcode = 11,
            StartSensor0 = 12,
            StartSensor1 = 13,
            MotorFwdWithCash = 14,
            MotorFwdWithoutCash = 15,
            MotorRevWithCash = 16,
            MotorRevWithoutCash = 17

        }

        /// <summary>
        /// None is the default value and is skipped in Evaluate.
        /// </summary>
        public enum Operations
        {
            None = 0,
            EQ = 1,
            LT = 2,
            LTEQ = 3,
            GT = 4,
            GTEQ = 5,
            BET = 6,
            BETI = 7,
            BETLI = 8,
            BETRI = 9,
        }
    }
}
