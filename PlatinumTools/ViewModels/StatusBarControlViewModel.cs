/*
 * Keeps the status bar's device fields (type, firmware, table revision, serial number, stat
 * string, colour) and a transient broadcast message in step with the selected device. The
 * constructor subscribes to device-notification and status-message events, and Dispose
 * unsubscribes from both. Attach and update events run ProcessDeviceArrival on a worker task. It
 * queries the device, builds a StatusContainer and passes it to SetDeviceState. Detach events, a
 * missing device or a failed query build a disconnected or error container instead. SetDeviceState
 * assigns every field inside DoOnUiThread, where an empty table revision sends the TableRevision
 * setter into GetCurrencyAttemptAsync's retried reads.
 */
using System.Windows.Media;

using NLog;

using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using PlatinumTools.Properties;

using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.ViewModels;

public class StatusBarControlViewModel 
    : ObservableModel, ISubscriber<DeviceNotificationEvent>, ISubscriber<ShowStatusMessageEvent>, IDisposable
{
    #region Constants
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// These are resource keys, not colours. GetResource resolves them to brushes each time a state
    /// is built.
    /// </summary>
    private const string ColorDeviceDisconnected = "Platinum.Brushes.WarningOrange";
    private const string ColorDeviceHasError = "Platinum.Brushes.DangerRed";
    private const string ColorDeviceOkay = "MahApps.Brushes.Accent";
    #endregion Constants

    #region Backing Fields
    private string _deviceType = string.Empty;
    private string _firmwareRevision = string.Empty;
    private string _tableRevision = string.Empty;
    private string _serialNumber = string.Empty;
    private string _statString = string.Empty;
    private string _broadcastMessage = string.Empty;
    /// <summary>
    /// Black only until the constructor applies the disconnected brush.
    /// </summary>
    private SolidColorBrush _statusColor = Brushes.Black;
    #endregion Backing Fields

    #region Properties
    public string DeviceType
    {
        get => _deviceType;
        set => SetProperty(ref _deviceType, value);
    }

    public string FirmwareRevision
    {
        get => _firmwareRevision;
        set => SetProperty(ref _firmwareRevision, value);
    }

    public string TableRevision
    {
        get => _tableRevision;
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // An empty or whitespace value clears the field and triggers up to three table
                // reads, and this setter blocks until they finish. A successful read assigns
                // TableRevision again with a non-empty value, so the recursion stops there.
                _tableRevision = string.Empty;
                GetCurrencyAttemptAsync(3).Wait();
                // The placeholder is stored only when every retry left the field empty, so an
                // earlier device's revision is never kept.
                if (_tableRevision == string.Empty)
                {
                    SetProperty(ref _tableRevision, "No Data Found");
                }
            }
            else
            {
                SetProperty(ref _tableRevision, value);
            }
        }
    }

    public string SerialNumber
    {
        get => _serialNumber;
        set => SetProperty(ref _serialNumber, value);
    }

    public string StatString
    {
        get => _statString;
        set => SetProperty(ref _statString, value);
    }

    public string BroadcastMessage
    {
        get => _broadcastMessage;
        set => SetProperty(ref _broadcastMessage, value);
    }

    public SolidColorBrush StatusColor
    {
        get => _statusColor;
        set => SetProperty(ref _statusColor, value);
    }

    #endregion Properties

    #region Constructor
    public StatusBarControlViewModel()
    {
        // Both subscriptions are undone in Dispose. Without it, the pub-sub manager keeps
        // delivering events to this instance.
        PubSubManager.Instance.Subscribe<DeviceNotificationEvent>(this);
        PubSubManager.Instance.Subscribe<ShowStatusMessageEvent>(this);
        // The disconnected container has an empty table revision. The setter therefore runs its
        // retry path, which finds no device, makes no reads and leaves "No Data Found".
        SetDeviceState(StatusContainer.CreateDisconnected(GetResource<SolidColorBrush>(ColorDeviceDisconnected)));
    }
    #endregion Constructor

    #region Methods
    public void Receive(DeviceNotificationEvent eventData)
    {
        Log.Debug("received device notification event");
        // Attached and Updated both re-read everything on a worker task. Detached is handled
        // synchronously on the caller's thread, and any other event type is ignored.
        switch (eventData.EventType)
        {
            case DeviceEventType.Attached:
                Task.Run(ProcessDeviceArrival);
                break;
            case DeviceEventType.Detached:
                ProcessDeviceRemoval();
                break;
            case DeviceEventType.Updated:
                Task.Run(ProcessDeviceArrival);
                break;
        }
    }

    public async Task GetCurrencyAttemptAsync(int retries)
    {
        // Every pass decrements retries, whether the read succeeded, returned null, threw, or no
        // PlatinumAcceptor was selected. For example, retries 3 with a bootloader selected makes
        // three passes and no read. Zero or less returns at once.
        while (retries > 0 && _tableRevision == string.Empty)
        {
            if (ConnectionManager.Instance.SelectedDevice?.GetDevice() is PlatinumAcceptor acceptor)
            {
                try
                {
                    // The setter waits for this on the UI thread, so the read must not resume there.
                    TableInformation? tableInformation = await acceptor.ReadTableInfoAsync().ConfigureAwait(false);
                    if (tableInformation is not null)
                    {
                        // Assigning through the property makes _tableRevision non-empty, which
                        // ends the while loop on the next check.
                        TableRevision = $"{tableInformation.Name} {tableInformation.FileRevision}";
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "failed to get table info: {Message}", ex.Message);
                }
            }

            retries--;
        }
    }

    public void Receive(ShowStatusMessageEvent @event)
    {
        DoOnUiThread(async () =>
        {
            // The message shows at once and DelayedExecution clears it to empty after the event's
            // Duration.
            BroadcastMessage = @event.Message;
            await DelayedExecution.Execute(() => BroadcastMessage = string.Empty, @event.Duration);
        });
    }

    private async Task ProcessDeviceArrival()
    {
        Log.Debug("processing device arrival");

        IPlatinumAcceptor? device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        // A null selected device is handled as a removal, so the bar shows Disconnected rather
        // than stale data.
        if (device is null)
        {
            Log.Debug("device not found, treating as a removal");
            ProcessDeviceRemoval();
            return;
        }

        try
        {
            // A null firmware revision shows the DISCONNECTED resource text instead of failing.
            string firmwareRevision = (await device.GetFirmwareRevisionAsync())?.ToString() ?? Resources.DISCONNECTED;
            string serialNumber = await device.GetSerialNumberAsync();
            FirmwareInfo firmwareInfo = await device.GetFirmwareInfoAsync();
            // A null FirmwareInfo gives an empty stat string.
            string statString = firmwareInfo?.StatString ?? string.Empty;
            // Stays empty for a bootloader or when the table read returns null. SetDeviceState
            // then routes the empty value through the TableRevision setter's retries.
            string tableRevision = string.Empty;
            string deviceType;
            SolidColorBrush statusColor;

            if (device is PlatinumAcceptor acceptor)
            {
                Log.Debug("detected platinum acceptor");
                deviceType = "Platinum";
                TableInformation? tableInformation = await acceptor.ReadTableInfoAsync();
                if (tableInformation is not null)
                {
                    tableRevision = $"{tableInformation.Name} {tableInformation.FileRevision}";
                }
                IEnumerable<ErrorReport> errors = await acceptor.GetErrorsAsync();
                // The colour is taken from the acceptor's error reports; see ParseErrors.
                statusColor = ParseErrors(errors);
            }
            else
            {
                Log.Debug("detected bootloader");
                deviceType = "Bootloader";
                // A bootloader is not queried for errors and always gets the accent colour.
                statusColor = GetResource<SolidColorBrush>(ColorDeviceOkay);
            }

            StatusContainer statusContainer = new(deviceType, firmwareRevision, tableRevision, serialNumber, statString, statusColor);
            SetDeviceState(statusContainer);
        }
        catch (Exception ex)
        {
            // Any exception from the queries above discards the partly read values, so only the
            // error label and red brush are shown.
            SetDeviceState(StatusContainer.CreateConnectionError(GetResource<SolidColorBrush>(ColorDeviceHasError)));
            Log.Error(ex, "failed to process device arrival: {Message}", ex.Message);
        }
    }

    /// <summary>
    /// The result is red when at least one report's code is outside the ignored set. For example,
    /// no reports or only LockChanged gives the accent colour, while LockChanged plus any other
    /// code gives red.
    /// </summary>
    private SolidColorBrush ParseErrors(IEnumerable<ErrorReport> errors)
    {
        var ignoredErrors = new HashSet<ushort>()
        {
            (ushort)WarningCode.LockChanged
        };

        return errors.Any(e => !ignoredErrors.Contains(e.Value)) ? GetResource<SolidColorBrush>(ColorDeviceHasError) : GetResource<SolidColorBrush>(ColorDeviceOkay);
    }

    private void ProcessDeviceRemoval()
    {
        Log.Debug("processing device removal");

        // The removal path builds the same container as the constructor's initial state.
        StatusContainer statusContainer = StatusContainer.CreateDisconnected(GetResource<SolidColorBrush>(ColorDeviceDisconnected));
        SetDeviceState(statusContainer);
    }

    private void SetDeviceState(StatusContainer container)
    {
        Ensure.IsNotNull(nameof(container), container);
        Log.Debug("setting device state: {Container}", container);

        // TableRevision is assigned before SerialNumber, StatusColor and StatString. When it is
        // empty its setter blocks on the table reads, so those later fields change only after the
        // retries end.
        DoOnUiThread(() => 
        {
            DeviceType = container.DeviceType;
            FirmwareRevision = container.FirmwareRevision;
            TableRevision = container.TableRevision;
            SerialNumber = container.SerialNumber;
            StatusColor = container.StatusColor;
            StatString = container.StatString;
            return Task.CompletedTask;
        });
    }
    #endregion Methods

    #region Nested Structures
    /// <summary>
    /// An immutable snapshot of one status-bar state, applied as a whole by SetDeviceState. The two
    /// factories give a label with every text field empty.
    /// </summary>
    internal record StatusContainer(string DeviceType, string FirmwareRevision, string TableRevision, string SerialNumber, string StatString, SolidColorBrush StatusColor)
    {
        public static StatusContainer CreateDisconnected(SolidColorBrush brush)
        {
            return new StatusContainer("Disconnected", string.Empty, string.Empty, string.Empty, string.Empty, brush); 
        }

        public static StatusContainer CreateConnectionError(SolidColorBrush brush)
        {
            // Used when device queries throw; the empty table revision again passes through the
            // setter's retry path.
            return new StatusContainer("Connection Error", string.Empty, string.Empty, string.Empty, string.Empty, brush);
        }
    }
    #endregion Nested Structures

    #region IDisposable
    public void Dispose()
    {
        // Stops both event subscriptions made in the constructor.
        PubSubManager.Instance.Unsubscribe<DeviceNotificationEvent>(this);
        PubSubManager.Instance.Unsubscribe<ShowStatusMessageEvent>(this);
    }
    #endregion IDisposable
}
