/*
 * Runs service-center tests on the selected acceptor and shows their results. StartTestAsync
 * branches on the current test blob's type. Motor tests run a stacker cycle or a tach move and
 * show the device's reply in a dialog, and LED tests call ToggleValLedsAsync. Sensor tests enable
 * the device's sensor monitor and start a background listen thread, which keeps the acceptor's
 * pubsub handler subscribed while the monitor runs. Each sensor event is appended to an optional
 * capture file, averaged in blocks of 50 samples and trimmed to the newest 25 points, which the
 * chart draws through the UI dispatcher. StopTestAsync cancels a pending motor wait, or disables
 * the monitor and ends the listen thread; _sync guards the running flag and the thread shared
 * between them.
 */
using LiveCharts;
using LiveCharts.Wpf;
using NLog;
using PlatinumTools.Models;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using static ZenvoVo.Platinum.Extensions;
using PlatinumTools.Core.Events;
using MahApps.Metro.Controls.Dialogs;
using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Pubsub;
using ZenvoVo.Platinum.Protocol;
using Environment = System.Environment;
using PlatinumTools.Models.ServiceCenter;

namespace PlatinumTools.ViewModels
{
    public class ServiceCenterViewModel : ObservableModel, INotifyPropertyChanged
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards IsMonitorRunning and _listenThread, which both the start and stop methods and the
        /// listen thread read and change.
        /// </summary>
        private readonly object _sync = new();

        public object Sync { get; } = new();

        private BaseTestBlob _currentTestBlob = new();
        private TestType _selectedTest;

        /// <summary>
        /// The chart's rolling window: averages of 50-sample blocks, trimmed to the newest 25.
        /// </summary>
        private readonly LinkedList<double> _dataPoints = new();

        public Func<double, string> Formatter { get; set; }

        /// <summary>
        /// Replaced on each StartTestAsync; cancelling it ends only the wait in RunMotorAsync.
        /// </summary>
        private CancellationTokenSource? _currentTokenSource;
        private bool _isRunning;

        /// <summary>
        /// Sample index for capture-file lines; this class never resets it, so numbering continues
        /// across events and monitor restarts.
        /// </summary>
        private long _sampleNumberCounter;

        public ServiceCenterViewModel()
        {
            // Formats values with no decimals, for example 12.6 as "13".
            Formatter = value => value.ToString("F0");

            // A single line series with no point markers; UpdateGraph writes into this series at
            // index 0.
            SeriesCollection seriesCollection = new();
            seriesCollection.Add(
                new LineSeries()
                {
                    Title = "Sensor Data",
                    Values = new ChartValues<double>(),
                    PointGeometry = null
                }
            );

            SeriesCollection = seriesCollection;
        }

        private bool _isFileLinkEnabled;
        private string _captureFile;
        private Thread? _listenThread;
        private bool _isMonitorRunning;
        
        private SeriesCollection _seriesCollection;

        public SeriesCollection SeriesCollection
        {
            get => _seriesCollection;
            set => SetProperty(ref _seriesCollection, value);
        }

        public bool IsMonitorRunning
        {
            get => _isMonitorRunning;
            set => SetProperty(ref _isMonitorRunning, value);
        }

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                if (SetProperty(ref _isRunning, value))
                {
                    OnPropertyChanged(nameof(IsRunning));
                }
            }
        }

        public string CaptureFile
        {
            get => _captureFile;
            set
            {
                SetProperty(ref _captureFile, value);
                // The file link is enabled only when the path names an existing file; WriteToFile
                // enables it after its first successful write.
                IsFileLinkEnabled = File.Exists(value);
            }
        }

        public bool IsFileLinkEnabled
        {
            get => _isFileLinkEnabled;
            set => SetProperty(ref _isFileLinkEnabled, value);
        }

        public BaseTestBlob CurrentTestBlob
        {
            get => _currentTestBlob;
            set => SetProperty(ref _currentTestBlob, value);
        }

       
        public async Task<ReturnCode> StartTestAsync()
        {
            try
            {
                _currentTokenSource = new CancellationTokenSource();

                // Every test runs on an acceptor; with none selected (or a bootloader) nothing runs.
                if (ConnectionManager.Instance.SelectedDevice?.GetDevice() is not PlatinumAcceptor)
                {
                    return ReturnCode.Error;
                }

                // Motor tests branch on MotorType: a stacker cycle, otherwise a tach move.
                if (_currentTestBlob.TestType == TestType.MOTOR)
                {
                    // The device's reply: the time a stacker cycle took, or the tachs a move read.
                    int motorResult = await RunMotorAsync();
                    
                    if (_currentTestBlob.MotorType == MotorType.STACKER)
                    {
                        PubSubManager.Instance.Notify(
                            new ShowModalMessageEvent(
                                "Cycle Stacker Result", "Time to execute (Ms): " + motorResult,
                                MessageDialogStyle.Affirmative)
                        );
                        return ReturnCode.SUCCESS;
                    }
        
                    PubSubManager.Instance.Notify(
                        new ShowModalMessageEvent("Tach run result", "Number of tachs read: " + motorResult,
                            MessageDialogStyle.Affirmative)
                    );
                    return ReturnCode.SUCCESS;
                }

                // Any type other than SENSOR ends here: LED runs its test, and every other type
                // shows an error and returns Error.
                if (_currentTestBlob.TestType != TestType.SENSOR)
                {

                    if (_currentTestBlob.TestType == TestType.LED)
                    {
                        PlatinumAcceptor acceptor = (PlatinumAcceptor)ConnectionManager.Instance.SelectedDevice.GetDevice()!;
                        ReturnCode returnCode =  await acceptor.ToggleValLedsAsync(_currentTestBlob.LedTime, _currentTestBlob.SensorEnabledArray);
                        PubSubManager.Instance.Notify(
                            new ShowModalMessageEvent("LED Test Result", "Result: " + returnCode,
                                MessageDialogStyle.Affirmative)
                        );
                        return returnCode;

                    }
                    else
                    {
                        PubSubManager.Instance.Notify(
                            new ShowModalMessageEvent(
                                Properties.Resources.ERROR, "Unknown test type, please select either Motor or Sensor",
                                MessageDialogStyle.Affirmative)
                        );
                    }
                    return ReturnCode.Error;
                }

                // Returns SUCCESS even when the monitor fails to start or is already running,
                // because StartMonitorAsync reports a failed start in its own dialog.
                await StartMonitorAsync();

                return ReturnCode.SUCCESS;
            }
            catch (OperationCanceledException)
            {
                // Stop ends the wait for a motor run and its result; the device still finishes the
                // move it was sent, since the device call takes no token.
                return ReturnCode.Error;
            }
            finally
            {
                // Sets the backing field directly, so no change notification is raised.
                _isRunning = false;
            }
        }

       public async Task StopTestAsync()
        {
            // LED tests and other types have nothing to stop.
            if (_currentTestBlob.TestType == TestType.SENSOR)
            {
                await StopMonitorAsync();
            }
            else if (_currentTestBlob.TestType == TestType.MOTOR)
            {
                // Does nothing when no test has been started yet.
                _currentTokenSource?.Cancel();
            }
        }

        private async Task<int> RunMotorAsync()
        {
            PlatinumAcceptor acceptor = (PlatinumAcceptor)ConnectionManager.Instance.SelectedDevice.GetDevice()!;

            if (_currentTestBlob.MotorType == MotorType.STACKER)
            {
                // When cancelled, WaitAsync throws OperationCanceledException, which
                // StartTestAsync catches.
                uint result = await acceptor.CycleStackerMotorAsync().WaitAsync(_currentTokenSource!.Token);
                return (int)result;
            }

            int tachCount = _currentTestBlob.MotorTach;
            if (_currentTestBlob.MotorDirection == MotorDirection.REVERSE)
            {
                // A reverse move sends a negative count; for example 200 tachs in reverse sends
                // -200.
                tachCount *= -1;
            }

            uint tachsRead = await acceptor.MoveTachsAsync(tachCount).WaitAsync(_currentTokenSource!.Token);
            return (int)tachsRead;
        }

        private async Task StartMonitorAsync()
        {
            PlatinumAcceptor? acceptor = (PlatinumAcceptor?)ConnectionManager.Instance.SelectedDevice?.GetDevice();
            if (acceptor is null)
            {
                return;
            }

            SensorMonitor sensorMonitor = new SensorMonitor()
            {
                Enabled = true,
                TargetSensor = _currentTestBlob.TargetSensor,
                TargetIndex = _currentTestBlob.TargetIndex,
                SampleRateMs = _currentTestBlob.SampleRateMs,
                SamplesInAverage = _currentTestBlob.SamplesInAverage
            };

            // The listen thread starts only after the device accepts the monitor settings; any
            // other return code leaves nothing running and is shown.
            ReturnCode returnCode = await acceptor.SetSensorMonitorAsync(sensorMonitor);
            
            if (returnCode is not ReturnCode.SUCCESS)
            {
                PubSubManager.Instance.Notify(
                    new ShowModalMessageEvent(Properties.Resources.ERROR, "Sensor test failed to start: " + returnCode,
                        MessageDialogStyle.Affirmative)
                );
                return;
            }

            lock (_sync)
            {
                // A second start while the monitor is running keeps the existing thread, although
                // the settings above were still sent to the device.
                if (IsMonitorRunning)
                {
                    return;
                }

                _listenThread = new Thread(ListenThread);
                // As a background thread it does not keep the process alive if the app exits while
                // monitoring.
                _listenThread.IsBackground = true;
                _listenThread.SetApartmentState(ApartmentState.STA);
                // The acceptor is passed in as the thread argument and read back in ListenThread.
                _listenThread.Start(acceptor);
                IsMonitorRunning = true;
            }
        }

        private async Task StopMonitorAsync()
        {
            // The device monitor is disabled before the thread is stopped; with no device
            // connected, only the thread is stopped.
            PlatinumAcceptor? acceptor = (PlatinumAcceptor?)ConnectionManager.Instance.SelectedDevice?.GetDevice();
            if (acceptor is null)
            {
                Log.Error("No device is connected, killing thread but cannot stop monitor");
            }
            else
            {
                // Only Enabled is set; the other monitor settings keep their defaults.
                SensorMonitor sensorMonitor = new SensorMonitor()
                {
                    Enabled = false,
                };
                try
                {
                    await acceptor.SetSensorMonitorAsync(sensorMonitor);
                }
                catch (Exception ex)
                {
                }
            }
            Thread? listenThread = null;
            lock (_sync)
            {
                // Only the first stop clears the flag and takes the thread; a repeated stop finds
                // nothing to join.
                if (IsMonitorRunning && _listenThread != null)
                {
                    IsMonitorRunning = false;
                    listenThread = _listenThread;
                    _listenThread = null;
                }
            }
            // Joined outside the lock, which the loop takes to check the flag: waits at most
            // 200 ms, and the loop sees the cleared flag on its next check, within about 50 ms.
            listenThread?.Join(TimeSpan.FromMilliseconds(200));
        }

        private void ListenThread(object o)
        {
            PlatinumAcceptor? acceptor = o as PlatinumAcceptor;
            if (acceptor is null)
            {
                return;
            }

            try
            {

                // The handler then runs on whatever thread raises the event, not on this thread,
                // which only waits for the flag to clear.
                acceptor.OnPubsubEvent += AcceptorOnPubsubEvent;

                // spin while the sensor is enabled
                while (true)
                {
                    // check for updated state
                    lock (_sync)
                    {
                        // Reads the field directly because the lock is already held.
                        if (!_isMonitorRunning)
                        {
                            break;
                        }

                        Thread.Sleep(50);
                    }

                }

                // Unsubscribes once the flag clears, so later events are no longer written to the
                // chart or the file.
                acceptor.OnPubsubEvent -= AcceptorOnPubsubEvent;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Non-SensorMon events are ignored. For example, 120 samples form blocks 0–49, 50–99 and
        /// 100–119, which add 3 points, the last one averaging only 20 samples.
        /// </summary>
        private void AcceptorOnPubsubEvent(object sender, BaseEvent e)
        {
            if (e is not SensorMon @event)
            {
                return;
            }

            List<double> data = ExtractData(@event).ToList();
            WriteToFile(data);
            
            foreach (double dataPoint in data.Select((value, index) => new { value, index })
                         .GroupBy(x => x.index / 50)
                         .Select(g => g.Average(x => x.value))
                         .ToList()
                    )
            {
                _dataPoints.AddLast(dataPoint);
            }
            
            while (_dataPoints.Count > 25)
            {
                _dataPoints.RemoveFirst();
            }
            
            UpdateGraph();
        }

        private void UpdateGraph()
        {
            // Invoke blocks this event thread until the UI thread has rebuilt the chart values
            // from the whole window.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // If the series values are not ChartValues<double>, nothing is drawn.
                if (SeriesCollection[0].Values is not ChartValues<double> values)
                {
                    return;
                }

                values.Clear();
                foreach (var dataPoint in _dataPoints)
                {
                    values.Add(dataPoint);
                }
            });
        }

        private static IEnumerable<double> ExtractData(SensorMon @event)
        {
            return @event.GetData().DeserializeShort().ToDouble();
        }

        private void WriteToFile(IEnumerable<double> data)
        {
            // Without a capture file nothing is written and the sample counter does not advance.
            if (string.IsNullOrEmpty(CaptureFile))
            {
                return;
            }

            // The Select is consumed by Join, so the counter advances line by line: from counter
            // 10, samples 512.0 and 498.0 give "10, 512" and "11, 498", leaving the counter at 12.
            string output = string.Join(
                Environment.NewLine,
                data.Select(x => $"{_sampleNumberCounter++}, {(int)x}")
            ) + Environment.NewLine;

            try
            {
                // The header naming the target sensor is written only when the file does not exist
                // yet.
                if (!File.Exists(CaptureFile))
                {
                    File.AppendAllText(CaptureFile, $"Sample Number, {_currentTestBlob.TargetSensor} {Environment.NewLine}");
                }

                File.AppendAllText(CaptureFile, output);
                // Reached only after a successful append, so the link becomes usable once the file
                // exists.
                IsFileLinkEnabled = true;
            }
            catch (Exception e)
            {
                // the user might have the file open, ignore.
            }
        }

        /// <summary>
        /// Returns one list item per stored device error, showing its message; the list is empty
        /// when no acceptor is selected.
        /// </summary>
        public async Task<IEnumerable<ListBoxItem>> GetErrors()
        {
            if (ConnectionManager.Instance.SelectedDevice?.GetDevice() is not PlatinumAcceptor platinumAcceptor)
            {
                return Enumerable.Empty<ListBoxItem>();
            }
            IEnumerable<ErrorReport> errorReports = await platinumAcceptor.GetErrorsAsync();
            List<ListBoxItem> listBoxItems = new List<ListBoxItem>();
            
            foreach (ErrorReport errorReport in errorReports)
            {
                // Each item shows only the report's message.
                listBoxItems.Add(new ListBoxItem() { Content = errorReport.Message });
            }

            return listBoxItems;
        }

        /// <summary>
        /// The IsRunning setter is the only caller of OnPropertyChanged in this class, and that
        /// call raises this event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
