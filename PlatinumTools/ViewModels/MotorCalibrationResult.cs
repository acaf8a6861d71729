/*
 * Holds six integer results of a motor calibration run as settable properties, all zero until
 * assigned.
 */
namespace PlatinumTools.ViewModels
{
    public class MotorCalibrationResult
    {
        public int AccTimeUs { get; set; }
        public int AvgAfterAcc { get; set; }
        public int MinAfterAcc { get; set; }
        public int MaxAfterAcc { get; set; }
        public int TachsToStop { get; set; }
        public int TachsToStopBrake { get; set; }

        /// <summary>
        /// Produces one comma-separated line of name-value pairs in declaration order, such as
        /// "AccTimeUs: 0, AvgAfterAcc: 0, ...".
        /// </summary>
        public override string ToString()
        {
            return $"AccTimeUs: {AccTimeUs}, AvgAfterAcc: {AvgAfterAcc}, MinAfterAcc: {MinAfterAcc}, MaxAfterAcc: {MaxAfterAcc}, TachsToStop: {TachsToStop}, TachsToStopBrake: {TachsToStopBrake}";
        }
    }
}
