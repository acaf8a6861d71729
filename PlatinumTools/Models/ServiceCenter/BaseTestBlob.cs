/*
 * Mutable settings for one service-center test: test type, motor choice, direction and tach,
 * target sensor and index, sample rate and averaging, per-sensor enable flags and LED time.
 * Properties only get and set their fields without checks, so callers must keep values in range.
 * Defaults are the transport motor, a tach of 10, a 10 ms sample rate, 5 samples per average, 15
 * disabled sensors and an LED time of 1000.
 */
using System.Windows.Controls;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.Models.ServiceCenter
{
    public class BaseTestBlob
    {
        private TestType _testType;
        private MotorDirection _motorDirection;
        private const int DefaultSampleRateMs = 10;
        private const byte DefaultSamplesPerAverage = 5;
        private bool _sensorEnabled;
        private SensorMonitor.Target _targetSensor;
        private byte _targetIndex;
        private MotorType _motorType = MotorType.TRANSPORT;
        private int _motorTach = 10;
        private byte _samplesInAverage = DefaultSamplesPerAverage;
        private int _sampleRateMs = DefaultSampleRateMs;
        /// <summary>
        /// Holds 15 flags, one per sensor position; the constructor sets this field again.
        /// </summary>
        private bool[] _sensorEnabledArray = new bool[15];
        private Int16 _ledTime = 1000;

        public BaseTestBlob()
        {
            // All 15 sensor flags start false, so a new blob enables no sensor.
            _sensorEnabledArray = new bool[15];
            for (int i = 0; i < _sensorEnabledArray.Length; i++)
            {
                _sensorEnabledArray[i] = false;
            }
        }

        public TestType TestType
        {
            get => this._testType;
            set => this._testType = value;
        }
        
        public MotorType MotorType
        {
            get => this._motorType;
            set => this._motorType = value;
        }

        public MotorDirection MotorDirection
        {
            get => this._motorDirection;
            set => this._motorDirection = value;
        }

        public int MotorTach
        {
            get => _motorTach;
            set => _motorTach = value;
        }

        public SensorMonitor.Target TargetSensor
        {
            get => this._targetSensor;
            set => this._targetSensor = value;
        }

        public byte TargetIndex
        {
            get => _targetIndex;
            set => _targetIndex = value;
        }

        public int SampleRateMs
        {
            get => _sampleRateMs;
            set => _sampleRateMs = value;
        }

        public byte SamplesInAverage
        {
            get => _samplesInAverage;
            set => _samplesInAverage = value;
        }

        /// <summary>
        /// The setter keeps the caller's array reference and does not check its length, so later
        /// changes to that array show here.
        /// </summary>
        public bool[] SensorEnabledArray
        {
            get => _sensorEnabledArray;
            set => _sensorEnabledArray = value;
        }

        public short LedTime
        {
            get => this._ledTime;
            set => this._ledTime = value;
        }
    }
}
