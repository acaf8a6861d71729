/*
 * Turns a packed integer of AFE calibration flags into findings. Each of the low 20 bits stands
 * for one Sensor, UV, RED or IR slot, and each clear bit is reported as a failed calibration. The
 * whole list is wrapped in one AnalysisResult tagged with the caller's group.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoVo.Platinum.Protocol.CalibrationAnalyzer
{
    public class AfeFlagsCheck : IAnalysisCheck
    {
        private string _fieldName;
        private readonly int _measuredValue;

        public AfeFlagsCheck(string fieldName, int measuredValue, NumericCheck.CalGroup group)
        {
            _fieldName = fieldName;
            _measuredValue = measuredValue;
            Group = group;
        }

        public NumericCheck.CalGroup Group { get; }

        private static readonly string[] BitDefs =
        [
            "Sensor0", "Sensor1", "Sensor2", "Sensor3", "Sensor4",
            "UV0", "UV1", "UV2", "UV3", "UV4",
            "RED0", "RED1", "RED2", "RED3", "RED4",
            "IR0", "IR1", "IR2", "IR3", "IR4"
        ];
        
        public AnalysisResult Evaluate()
        {
            List<string> errors = new(BitDefs.Length);
            // BitArray puts bit 0 of the int at index 0. For example, 0xFFFFF passes all 20 slots,
            // while 0xFFFFE fails only Sensor0.
            BitArray bits = new(new[] { _measuredValue });
            for (int i = 0; i < 20; i++)
            {
                if (!bits.Get(i))
                {
                    errors.Add(BitDefs[i] + " failed calibration");
                }
            }

            // When no bit is clear, the empty array still goes through ErrorStrings, so IsPassing
            // is true and Error is an empty string.
            return AnalysisResult.ErrorStrings(errors.Select(e => new CalError { Error = _fieldName, Message = e }).ToArray(), Group);
            
        }
    }
}
