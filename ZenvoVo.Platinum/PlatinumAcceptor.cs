/*
 * Wraps a validator reached over two bulk devices: the stream device carries request/reply
 * commands and the event device carries published events. Most public methods build a short-lived
 * client (config, scanner, calibration, ping, log, error or telemetry) over the stream device and
 * the shared AsyncLock, then forward the call, so every client's commands go through one lock. The
 * EventListener reads the event device and raises OnPubsubEvent; the event's accessors start it on
 * subscription and stop it once no handler is left. The calibration workflows attach a local
 * handler, send a start command, then wait on a semaphore that specific calibration events
 * release, and detach the handler in a finally block. Removal of either device raises
 * OnDeviceRemoved and closes that device, and Dispose disposes both devices.
 */
using System.ComponentModel;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.IO.Bulk;
using ZenvoVo.Platinum.Client;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Pubsub;

namespace ZenvoVo.Platinum;

/// <summary>
/// The main interface for interacting with the Platinum Acceptor between client
/// applications and the validator's firmware.
/// </summary>
public class PlatinumAcceptor : IPlatinumAcceptor, IDisposable, IProgrammable
{
    #region Constructor

    /// <summary>
    /// Constructs an instance of the <see cref="PlatinumAcceptor"/> which handles
    /// all interactions with the validator.
    /// </summary>
    /// <param name="streamDevice">The device used to communicate with the validator's data channel</param>
    /// <param name="eventDevice">The device used to communicate with the validator's event channel</param>
    /// <param name="cancellationToken">The token used by the stream lock</param>
    public PlatinumAcceptor(IPlatinumBulkDevice streamDevice, IPlatinumBulkDevice eventDevice,
        CancellationToken cancellationToken)
    {
        // Both devices are checked before any field is assigned, any timeout is set or any removal
        // handler is attached.
        Ensure.IsNotNull(nameof(streamDevice), streamDevice);
        Ensure.IsNotNull(nameof(eventDevice), eventDevice);

        // Initialize our devices and lock. We'll use this to synchronize access
        _streamDevice = streamDevice;
        // ConnectionToken reads this lock's Token, so the connection state callers see is whatever
        // the lock holds, not a property of either device.
        _streamLock = new AsyncLock(cancellationToken);
        // The command channel gets a 7000 ms read timeout, because each request waits on this
        // channel for the validator's reply.
        _streamDevice.ReadTimeout = (int)TimeSpan.FromSeconds(7).TotalMilliseconds;

        _eventDevice = eventDevice;
        // A 100 ms read timeout limits how long a single event-channel read can block when nothing
        // has been published.
        _eventDevice.ReadTimeout = (int)TimeSpan.FromMilliseconds(100).TotalMilliseconds;

        // Both channels get the same 3000 ms write timeout and the same removal handler, so
        // removal of either one raises OnDeviceRemoved.
        foreach (var device in new IPlatinumBulkDevice[] { _streamDevice, _eventDevice })
        {
            device.WriteTimeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
            // Handle the surprise-remove event
            device.OnRemove += DeviceOnRemove;
        }

        // The listener shares the stream lock with every command client. The first OnPubsubEvent
        // subscription starts it.
        _eventListener = new EventListener(_eventDevice, _streamLock);

        // A default Revlev marks the revision as not yet known. GetFirmwareRevisionAsync treats
        // IsDefault() as a cache miss and asks the firmware.
        FirmwareRevision = new Revlev(); // When constructing a new acceptor the revision is zero by default.

        Logger.Debug($"Created new Platinum: {_streamDevice}");
    }

    /// <summary>
    /// One static logger serves all instances.
    /// </summary>
    private static readonly ILog Logger = LogProvider.For<PlatinumAcceptor>();

    #endregion

    #region Device management

    /// <summary>
    /// Identifiers to use when requesting access from Windows to interact with the validator.
    /// </summary>
    private readonly IPlatinumBulkDevice _streamDevice;

    /// <summary>
    /// The event channel is read only by the EventListener. This class itself sets only its
    /// timeouts and removal handler, and disposes it.
    /// </summary>
    private readonly IPlatinumBulkDevice _eventDevice;

    /// <summary>
    /// Every OnPubsubEvent handler is registered on this listener, not on the class, so the
    /// listener's subscriber list decides whether it keeps running.
    /// </summary>
    private readonly EventListener _eventListener;

    /// <summary>
    /// Guards the OnPubsubEvent accessors so that changes to the subscriber list, Start/Stop and
    /// IsPubsubEnabled happen together, even when several callers subscribe at once.
    /// </summary>
    private readonly object _eventLock = new();
    // This lock is used to guard access to the Platinum library's resources.
    // It can be awaited before issuing commands to the validator, and will
    // reject re-entrancy to avoid clobbering a pending request.
    // This allows one thread to be issuing requests and monitoring events.
    private readonly AsyncLock _streamLock;

    /// <summary>
    /// Raised once for each device that reports removal, so a subscriber can be called twice if
    /// both channels go away.
    /// </summary>
    public event EventHandler? OnDeviceRemoved;

    /// <summary>
    /// The handler runs at most once per device: it notifies subscribers first, then unhooks itself
    /// and closes the device that raised the event.
    /// </summary>
    private void DeviceOnRemove(object? sender, EventArgs e)
    {
        // Only senders that are IUsbBulkDevice are handled. Any other sender is ignored, and the
        // handler stays attached to it.
        if (sender is not IUsbBulkDevice device)
        {
            return;
        }

        Logger.Trace("DeviceOnRemove: {Device}", device.DeviceId);
        OnDeviceRemoved?.Invoke(this, EventArgs.Empty);

        device.OnRemove -= DeviceOnRemove;
        device.Close();
    }

    /// <summary>
    /// The token signaled when the validator is disconnected, meaning that any attempts
    /// to communicate with it will fail until it is reconnected.
    /// Cancellation tokens are never signaled after being initialized, so this token
    /// will be replaced with a new one when the validator is reconnected. Be sure to
    /// re-request this token during any connection-state checks.
    /// The device is always open unless awaiting/waiting on reconnect.
    /// </summary>
    public CancellationToken ConnectionToken => _streamLock.Token;

    /// <summary>
    /// Only the stream device's open state counts here; the event device is not checked. Reboot
    /// samples this value.
    /// </summary>
    public bool IsDeviceReady => _streamDevice.IsOpen;

    #region USB Identifiers

    /// <summary>
    /// Interface number and channel indexes are read live from the devices on each access, not
    /// cached.
    /// </summary>
    public int InterfaceId => _streamDevice.InterfaceNo;

    public int DataChannelIndex => _streamDevice.DeviceId;

    public int EventChannelIndex => _eventDevice.DeviceId;

    #endregion

    #endregion

    #region Events and Event-based Methods

    /// <summary>
    /// Gets or sets a value indicating whether pubsub is enabled.
    /// Be cautious when setting this value; it is not meant to be changed by the user.
    /// </summary>
    public bool IsPubsubEnabled { get; private set; }

    /// <summary>
    /// Cache for GetFirmwareRevisionAsync. It stays default until a ping returns firmware info.
    /// </summary>
    public Revlev FirmwareRevision { get; private set; }

    /// <summary>
    /// Custom accessors route every subscription to the EventListener, so the listener runs only
    /// while it has at least one handler.
    /// </summary>
    public event EventHandler<BaseEvent> OnPubsubEvent
    {
        add
        {
            Logger.Debug("Enabling event monitor");
            lock (_eventLock)
            {
                _eventListener.OnPubsubEvent += value;
                // Start is called on every subscription, not only the first. Repeated starts go to
                // the listener each time a handler is added.
                _eventListener.Start();
                IsPubsubEnabled = true;
            }
        }
        remove
        {
            Logger.Debug("Disabling event monitor");
            lock (_eventLock)
            {
                _eventListener.OnPubsubEvent -= value;
                // The listener stops and the flag clears only when the last handler is removed.
                if (_eventListener.HasSubscribers) return;
                // Reached only after the last handler is gone. IsPubsubEnabled then goes false,
                // and Dispose uses that flag to decide whether to stop the listener.
                _eventListener.Stop();
                IsPubsubEnabled = false;
            }
        }
    }

    /// <summary>
    /// Sends the collect request, then waits up to the given timeout for a WRITE_READY calibration
    /// event. A non-SUCCESS start code is returned unchanged, a timeout gives ERR, and WRITE_READY
    /// gives SUCCESS.
    /// </summary>
    public async Task<ReturnCode> CollectCalibrationProfileAsync(CalProfileType profileType, TimeSpan timeout)
    {
        Logger.Debug("CollectCalibrationProfileAsync: profileType={Type}, timeout={Timeout}", profileType, timeout);

        var calClient = new CalibrationClient(_streamDevice, _streamLock);

        // The count starts at zero, so the wait below completes only after a WRITE_READY release,
        // or when the timeout runs out.
        var eventTrigger = new SemaphoreSlim(0);

        void Handler(object? sender, BaseEvent? e)
        {
            // Events from publishers other than Cal, and null events, are dropped. Other
            // subscribers still get them from the listener.
            if (e == null || e.Publisher != Publishers.Cal)
            {
                return;
            }

            // Paper insert and remove events are only logged, and the save events are ignored.
            // WRITE_READY is the only case that affects the method's result.
            switch (e.EventId)
            {
                // Inform the user to insert calibration paper
                case (ushort)CalEvents.PAPER_INSERT:
                    Logger.Info("Insert calibration paper");
                    break;
                // Inform the user to remove calibration paper
                case (ushort)CalEvents.PAPER_REMOVE:
                    Logger.Info("Remove calibration paper");
                    break;
                // Inform the user to repeat the collect cal request to read hardware data
                case (ushort)CalEvents.WRITE_READY:
                    eventTrigger.Release();
                    Logger.Info("Calibration data is ready to read");
                    break;
                // Unused
                case (ushort)CalEvents.SAVE_READY:
                case (ushort)CalEvents.SAVE_START:
                    break;
                default:
                    Logger.Warn("Unhandled event id: {Id}", e.EventId);
                    break;
            }
        }

        // The handler is attached before the collect request is sent, so a WRITE_READY published
        // right after it is not missed.
        OnPubsubEvent += Handler;
        try
        {
            // The command goes out over the stream device under the shared lock while the listener
            // keeps watching the event channel.
            var result = await calClient.CollectCalProfile(profileType);
            if (result != ReturnCode.SUCCESS)
            {
                Logger.Error("Failed to start cal profile collection: {Result}", result);
                return result;
            }

            // WaitAsync returns false when the timeout passes without a release. For example, with
            // a 30 s timeout and no WRITE_READY in that time, the method returns ERR.
            if (!await eventTrigger.WaitAsync(timeout))
            {
                Logger.Error("Calibration profile collection timed out");
                return ReturnCode.ERR;
            }
        }
        finally
        {
            // The handler is always detached, including after a timeout.
            OnPubsubEvent -= Handler;
        }

        // Reached only when the start code was SUCCESS and WRITE_READY arrived in time.
        return ReturnCode.SUCCESS;
    }

    /// <summary>
    /// A plain command with no event handling; it reads whatever profile the validator has stored.
    /// </summary>
    public Task<CalProfile> ReadCalProfileAsync()
    {
        Logger.Debug("ReadCalProfileAsync");
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        return calClient.ReadStoredCalProfile();
    }

    public Task<ReturnCode> EnableDataCollectionAsync(DataCollectionConfig config)
    {
        Logger.Debug("EnableDataCollectionAsync: config={Config}", config);
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The config object is passed to the scanner client unchanged. This method does no
        // validation.
        return scannerClient.EnableDataCollectionAsync(config);
    }

    public Task<ReturnCode> DisableDataCollectionAsync()
    {
        Logger.Debug("DisableDataCollectionAsync");
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // Disabling reuses the enable command with Enabled set to false; every other config field
        // keeps its default value.
        var config = new DataCollectionConfig
        {
            Enabled = false
        };
        return scannerClient.EnableDataCollectionAsync(config);
    }

    public Task<ReturnCode> ForceDcBillInsertAsync()
    {
        Logger.Debug("ForceDcBillInsertAsync");
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        return scannerClient.ForceDcBillInsert();
    }

    public Task<ScanData> ReadSampleAsync(int retries = 0)
    {
        Logger.Debug("ReadSampleAsync: retries={Retries}", retries);
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The retry count is passed through unchanged. The default of zero means a single attempt
        // is asked for.
        return scannerClient.ReadNextSampleAsync(retries);
    }

    public Task<SensorProfile> ReadValProfileAsync()
    {
        Logger.Debug("ReadValProfileAsync");
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        return scannerClient.ReadValProfileAsync();
    }

    public Task<ReturnCode> WriteValProfileAsync(SensorProfile profile)
    {
        Logger.Debug("WriteSensorProfileAsync: profile={Profile}", profile);
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        return scannerClient.WriteValProfileAsync(profile);
    }

    public Task<ReturnCode> WriteConfigurationAsync(BinaryFile config)
    {
        // Only the file's length is logged, not its contents.
        Logger.Debug("WriteConfigurationAsync: file_size={Length}", config.Length);
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return configClient.WriteConfigFile(config);
    }

    public Task<ReturnCode> WriteConfigurationAsync(ConfigurationBlob config)
    {
        Logger.Debug("WriteConfigurationAsync");
        // The blob is serialized to bytes, wrapped as a BinaryFile and sent through the file
        // overload, so both overloads end in the same WriteConfigFile call.
        var file = BinaryFile.From(config.Serialize());
        return WriteConfigurationAsync(file);
    }

    public Task<ConfigurationBlob> ReadConfigurationAsync()
    {
        Logger.Debug("ReadConfigurationAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return configClient.ReadConfigFileAsync();
    }

    public Task<ConfigurationBlob> ReadDefaultConfigurationAsync()
    {
        Logger.Debug("ReadDefaultConfigurationAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return configClient.ReadDefaultConfigFileAsync();
    }

    /// <summary>
    /// Does not use this instance's devices or lock. The update manager works through the given
    /// connection manager and monitor.
    /// </summary>
    public async Task<ReturnCode> FlashUpdateTargetAsync(BinaryFile firmware, IConnectionManager connectionManager,
        IProgressMonitor monitor, TimeSpan timeout)
    {
        var updateManager = new FlashUpdateManager();
        // The timeout covers the whole update. The token source cancels its token once the time
        // passes, and `using var` disposes it only after the awaited update returns.
        using var tokenSource = new CancellationTokenSource(timeout);
        var token = tokenSource.Token;
        var result = await updateManager.FlashUpdateAsync(firmware, monitor, connectionManager, token);
        Logger.Info("Update result: {Result}", result);
        return result;
    }

    #endregion

    #region Basic Device Commands
    
    /// <summary>
    /// Gets the firmwareInfo revision as needed, and caches the result for future queries.
    /// </summary>
    /// <returns>The current revision as a <see cref="Revlev"/>.</returns>
    public async Task<Revlev> GetFirmwareRevisionAsync()
    {
        // Only the first call that gets a reply pays for I/O. For example, the first call pings
        // and stores the revision, and later calls return it at once. If the ping yields null, the
        // default is stored again and the next call pings again.
        Logger.Trace("GetFirmwareRevision");
        // If we already know the revision, return it.
        if (!FirmwareRevision.IsDefault())
        {
            return FirmwareRevision;
        }

        var pingClient = new PingClient(_streamDevice, _streamLock);
        var response = await pingClient.PingFirmwareInfoAsync();

        // A null response or a null Revlev both give a default revision, which keeps the cache
        // marked as unknown.
        FirmwareRevision = response?.Revlev ?? new Revlev();

        return FirmwareRevision;
    }

    public async Task<FirmwareInfo> GetFirmwareInfoAsync()
    {
        Logger.Trace("GetFirmwareInfo");
        var pingClient = new PingClient(_streamDevice, _streamLock);
        // A null ping reply becomes an empty FirmwareInfo, so this method never returns null.
        // Unlike the revision, this info is not cached.
        return await pingClient.PingFirmwareInfoAsync() ?? new FirmwareInfo();
    }

    public async Task<ReturnCode> PingAsync()
    {
        Logger.Debug("PingAsync");
        var pingClient = new PingClient(_streamDevice, _streamLock);
        // Success means only that firmware info came back; its contents are not checked.
        var fwInfo = await pingClient.PingFirmwareInfoAsync();
        return fwInfo == null ? ReturnCode.ERR : ReturnCode.SUCCESS;
    }

    /// <summary>
    /// Gets the USB serial number for the acceptor from the USB device descriptor.
    /// This is not the logical serial number.
    /// It is recommended to use <see cref="GetSerialNumberAsync"/> or <see cref="ReadHardwareInfoAsync"/>
    /// instead.
    /// </summary>
    public string UsbSerialNumber => _streamDevice.SerialNumber;

    /// <summary>
    ///     Gets the serial number from the acceptor.
    /// </summary>
    public async Task<string> GetSerialNumberAsync()
    {
        Logger.Debug("GetSerialNumberAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // A null serial number is returned as an empty string.
        return await configClient.GetSerialNumberAsync() ?? string.Empty;
    }

    /// <summary>
    /// Sets the acceptor's serial number.
    /// </summary>
    /// <param name="serialNumber">New hardware serial number to use.</param>
    /// <returns>Status of the request as a <see cref="ReturnCode"/>.</returns>
    public Task<ReturnCode> SetSerialNumberAsync(string serialNumber)
    {
        Logger.Debug("SetSerialNumberAsync: sn={SN}", serialNumber);
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return configClient.SetSerialNumberAsync(serialNumber);
    }

    /// <summary>
    /// The return code reflects the device state checked before the reboot command, not the result
    /// of RebootAsync. If the stream device is closed, ERR_NOT_OPEN is returned but RebootAsync is
    /// still awaited.
    /// </summary>
    public async Task<ReturnCode> Reboot()
    {
        Logger.Debug("Reboot");
        var configClient = new ConfigClient(_streamDevice, _streamLock);

        var ret = IsDeviceReady ? ReturnCode.SUCCESS : ReturnCode.ERR_NOT_OPEN;

        await configClient.RebootAsync();

        return ret;
    }

    public async Task<bool> IsRevisionAtLeastAsync(Revlev required)
    {
        Logger.Debug("IsRevisionAtLeastAsync: revlev={Required}", required);
        // Uses the cached revision when it is known. If the firmware never answered, the default
        // Revlev is compared against the required one.
        return await GetFirmwareRevisionAsync() >= required;
    }

    public Task<CalibrationResult> ReadCalibrationResultAsync()
    {
        Logger.Debug("ReadCalibrationResultAsync");
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        return calClient.ReadCalibrationResult();
    }


    public Task<CalOasProfile> ReadOasProfileAsync(byte gain)
    {
        Logger.Debug("ReadOasProfileAsync: gain={gain}", gain);
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        // The gain byte is passed through without a range check.
        return calClient.ReadOasProfile(gain);
    }

    public Task<CcsProfile> ReadCcsProfileAsync(ConstantCurrentSources source)
    {
        Logger.Debug("ReadCcsProfileAsync: source={source}", source);
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        // The source selector goes straight to the calibration client.
        return calClient.ReadCcsProfile(source);
    }

    /// <summary>
    /// Starts auto-calibration, then waits three times, each with the full timeout. A 60 s timeout
    /// can therefore wait up to about 180 s after the start command. A start failure or any timeout
    /// returns ERR, and all three releases return SUCCESS.
    /// </summary>
    public async Task<ReturnCode> AutoCalibrateAsync(CalibrationConfig config, TimeSpan timeout,
        EventCallback? eventCallback = null)
    {
        Logger.Trace("AutoCalibrateAsync: config={Config}, timeout={Timeout}", config, timeout);
        var calClient = new CalibrationClient(_streamDevice, _streamLock);

        // Each Release lets exactly one wait through. The three waits below are matched to
        // INSERT_PAPER, INSERTED_PAPER and CALIBRATION_WRITE_COMPLETED in that order.
        var eventTrigger = new SemaphoreSlim(0);

        void EventHandler(object? _, BaseEvent? e)
        {
            if (e == null || e.Publisher != Publishers.Cal)
            {
                return;
            }

            // The optional callback gets every Cal event before the switch, including ids that
            // this method only logs or does not recognize.
            eventCallback?.Invoke(e.Publisher, e);

            switch (e.EventId)
            {
                // Inform the user that calibration is in-progress
                case (ushort)CalEvents.CALIBRATION_START:
                    Logger.Info("Calibration started");
                    break;
                // Inform the user to remove the cashbox before proceeding
                case (ushort)CalEvents.REMOVE_CASHBOX:
                    Logger.Info("Awaiting cashbox removal");
                    break;
                // Inform the user that cashbox removal was acknowledged
                case (ushort)CalEvents.REMOVED_CASHBOX:
                    Logger.Info("Cashbox removed, proceeding");
                    break;
                // Inform the user to install the cashbox before proceeding
                case (ushort)CalEvents.INSTALL_CASHBOX:
                    Logger.Info("Awaiting cashbox install");
                    break;
                // Inform the user that cashbox installation was acknowledged
                case (ushort)CalEvents.INSTALLED_CASHBOX:
                    Logger.Info("Cashbox installed");
                    break;
                // Inform the user to insert the paper before proceeding
                case (ushort)CalEvents.INSERT_PAPER:
                    Logger.Info("Awaiting paper insertion");
                    // First release, matched by the first wait below.
                    eventTrigger.Release();
                    break;
                // Inform the user it is now safe to remove the cal paper
                case (ushort)CalEvents.INSERTED_PAPER:
                    Logger.Info("Paper inserted");
                    // Second release, matched by the second wait.
                    eventTrigger.Release();
                    break;
                // Inform the user that cal is done
                case (ushort)CalEvents.CALIBRATION_COMPLETED:
                    Logger.Info("Calibration completed");
                    break;
                // Inform the user that cal-write is done
                case (ushort)CalEvents.CALIBRATION_WRITE_COMPLETED:
                    Logger.Info("Calibration save completed");
                    // Third release. Only after it can the method return SUCCESS.
                    eventTrigger.Release();
                    break;
                // Inform the user to remove the cal paper before proceeding
                case (ushort)CalEvents.REMOVE_PAPER:
                    Logger.Info("Awaiting cal paper removal");
                    break;
                // Inform the user that paper removal was acknowledged
                case (ushort)CalEvents.REMOVED_PAPER:
                    Logger.Info("Cal paper removed");
                    break;
                default:
                    Logger.Warn("Unknown event: {Id}", e.EventId);
                    break;
            }
        }

        OnPubsubEvent += EventHandler;

        try
        {
            // Any non-SUCCESS start code becomes ERR here, whereas CollectCalibrationProfileAsync
            // returns the original code.
            var result = await calClient.AutoCalibrate(config);
            if (result != ReturnCode.SUCCESS)
            {
                Logger.Error("Unable to start calibration: {ReturnCode}", result);
                return ReturnCode.ERR;
            }

            // A Release that arrives while no wait is pending is kept for the next wait, so an
            // early event still satisfies it.
            if (!await eventTrigger.WaitAsync(timeout))
            {
                Logger.Error("Timed out waiting for auto-calibration to finish");
                return ReturnCode.ERR;
            }

            // Uses a fresh full timeout, counted from the end of the first wait rather than from
            // the start of calibration.
            if (!await eventTrigger.WaitAsync(timeout))
            {
                Logger.Error("Timed out waiting for paper insertion");
                return ReturnCode.ERR;
            }

            // If CALIBRATION_WRITE_COMPLETED does not arrive in time, calibration may have
            // finished on the device but this method still reports ERR.
            if (!await eventTrigger.WaitAsync(timeout))
            {
                Logger.Error("Calibration export timed out");
                return ReturnCode.ERR;
            }
        }
        finally
        {
            // The handler is detached even after a failure or timeout. This removal also stops the
            // event listener when no other handler is attached.
            OnPubsubEvent -= EventHandler;
        }

        return ReturnCode.SUCCESS;
    }

    public Task<ReturnCode> UploadFileAsync(BinaryFile file)
    {
        Logger.Debug("UploadFileAsync: file_size={Length}", file.Length);
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The file is passed through; only its length is logged.
        return configClient.UploadFileAsync(file);
    }

    /// <summary>
    /// Attaching the handler starts the event listener, and the handler sets paperEvent when a Cal
    /// INSERT_PAPER event arrives.
    /// </summary>
    public Task<ReturnCode> CalibrateValArrayAsync(bool save)
    {
        Logger.Debug("CalibrateValArrayAsync: save={Save}", save);
        var paperEvent = new AutoResetEvent(false);

        void EventHandler(object? _, BaseEvent? baseEvent)
        {
            if (baseEvent == null ||
                baseEvent.Publisher != Publishers.Cal ||
                baseEvent.EventId != (ushort)CalEvents.INSERT_PAPER)
            {
                return;
            }

            paperEvent.Set();
        }

        OnPubsubEvent += EventHandler;
        Logger.Info("Awaiting paper insertion");
        try
        {
            var calClient = new CalibrationClient(_streamDevice, _streamLock);
            // The client's task is returned, not awaited, so the finally block detaches the
            // handler as soon as CalibrateValArray returns its task, not when calibration
            // completes.
            return calClient.CalibrateValArray(save);
        }
        finally
        {
            OnPubsubEvent -= EventHandler;
        }
    }

    public Task<ReturnCode> SetRamFlagsAsync(RamFlagTarget target, RamFlags flags)
    {
        Logger.Debug("SetRamFlagsAsync: {Target}, {Flags}", target, flags);
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The target and flags are forwarded unchanged; clearing is a separate command, not flags
        // set to zero.
        return configClient.SetRamFlagsAsync(target, flags);
    }

    public Task<ReturnCode> ClearRamFlagsAsync()
    {
        Logger.Debug("ClearRamFlagsAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return configClient.ClearRamFlagsAsync();
    }

    public Task<ReturnCode> SetSensorMonitorAsync(SensorMonitor monitor)
    {
        Logger.Debug("SetSensorMonitorAsync: {Monitor}", monitor);
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The monitor setting is forwarded unchanged to the scanner client.
        return scannerClient.SetSensorMonitorAsync(monitor);
    }

    public Task<ReturnCode> SetScannerModeAsync(ScannerMode mode)
    {
        Logger.Debug("SetScannerModeAsync: {Mode}", mode);
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The mode value is forwarded unchanged.
        return scannerClient.SetScannerModeAsync(mode);
    }

    public Task<uint> MoveTachsAsync(int tachs)
    {
        Logger.Debug("MoveTachsAsync: {Tachs}", tachs);
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The signed tach count is passed through, and the scanner client's unsigned result is
        // returned as is.
        return scannerClient.MoveTachsAsync(tachs);
    }

    public Task<TableInformation> ReadTableInfoAsync()
    {
        Logger.Debug("ReadTableInfoAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // A plain read through a new config client.
        return configClient.ReadTableInfoAsync();
    }

    public Task<HardwareInformation?> ReadHardwareInfoAsync()
    {
        Logger.Debug("ReadHardwareInfoAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The nullable result is passed through. ReadUniqueIdAsync relies on this call and allows
        // for null.
        return configClient.ReadHardwareInfoAsync();
    }

    public Task<LogEntry?> ReadLogEntryAsync()
    {
        Logger.Debug("ReadLogMessageAsync");
        var logClient = new LogClient(_streamDevice, _streamLock);
        // Reads one entry. Its result, which may be null, can be passed to ReadLogMessageAsync.
        return logClient.GetLogEntry();
    }

    public Task<LogEntryMessage?> ReadLogMessageAsync(LogEntry? logEntry)
    {
        Logger.Debug("ReadLogMessageAsync");
        var logClient = new LogClient(_streamDevice, _streamLock);
        // The entry is forwarded as given, including null.
        return logClient.ReadLogEntryMessage(logEntry);
    }

    public Task<uint> GetTachLogCountAsync()
    {
        Logger.Debug("GetTachLogCountAsync");
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // Returns the count as reported. ReadTachLogEntriesAsync takes its own count and does not
        // check it against this value.
        return scannerClient.GetTachLogCount();
    }

    public Task<IEnumerable<ScanTachLogEntry>> ReadTachLogEntriesAsync(uint count)
    {
        Logger.Debug("ReadTachLogCountAsync");
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The requested count goes to the scanner client unchanged.
        return scannerClient.ReadTachLogEntries(count);
    }

    public Task<CalProfile> ReadLastCalProfileAsync()
    {
        Logger.Debug("ReadLastCalProfileAsync");
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        // Reads the last profile, which can differ from the stored profile that
        // ReadCalProfileAsync reads.
        return calClient.ReadLastCalProfile();
    }

    public Task<bool?> IsCalibratedAsync()
    {
        Logger.Debug("IsCalibratedAsync");
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        // Null means the client returned no status; it is passed through without being mapped to
        // false.
        return calClient.GetCalibrationStatus();
    }

    public Task<ReturnCode> SetCalibrationEnableAsync(bool enabled)
    {
        Logger.Debug("SetCalibrationEnableAsync: {Enabled}", enabled);
        var calClient = new CalibrationClient(_streamDevice, _streamLock);
        // The flag is forwarded unchanged.
        return calClient.SetCalibrationEnable(enabled);
    }

    /// <summary>
    /// Hidden from IntelliSense and designer property grids. The auth code is never logged; the log
    /// line shows only a mask.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public Task<ReturnCode> EnableCliAsync(byte[] authCode)
    {
        Logger.Debug("EnableCliAsync: ***");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return configClient.EnableCli(authCode);
    }

    /// <summary>
    /// Reads the error count, then reads each report from index 0 to count − 1 as a separate
    /// command. A null report is skipped with a warning, so a count of 3 with index 1 null gives
    /// two reports.
    /// </summary>
    public async Task<IEnumerable<ErrorReport>> GetErrorsAsync()
    {
        Logger.Debug("GetErrorCountAsync");
        var client = new ErrorClient(_streamDevice, _streamLock);
        var count = await client.GetErrorCount();
        if (count == 0)
        {
            // A count of zero returns an empty collection without any report reads.
            return [];
        }

        // The list's capacity is the reported count; the final size can be smaller when reports
        // are skipped.
        var result = new List<ErrorReport>(count);

        for (var index = 0; index < count; index++)
        {
            var report = await client.ReadErrorReport(index);
            if (report != null)
            {
                result.Add(report);
            }
            else
            {
                Logger.Warn("Skipping malformed error report from index {Index}", index);
            }
        }

        return result;
    }

    public Task<TelemetryReport> ReadTelemetryAsync()
    {
        Logger.Debug("ReadTelemetryAsync");
        var client = new TelemetryClient(_streamDevice, _streamLock);
        // A plain read through a new telemetry client.
        return client.ReadTelemetry();
    }

    public async Task<ReturnCode> ClearAcceptanceDataTelemetryAsync()
    {
        Logger.Debug("ClearAcceptanceDataTelemetryAsync");
        var client = new TelemetryClient(_streamDevice, _streamLock);
        // Clears only acceptance-data telemetry; EraseTelemetryAsync below sends a separate erase
        // command.
        return await client.ClearAcceptanceDataTelemetry();
    }

    public async Task<ReturnCode> EraseTelemetryAsync()
    {
        Logger.Debug("EraseTelemetryAsync");
        var client = new TelemetryClient(_streamDevice, _streamLock);
        return await client.EraseTelemetry();
    }

    public async Task<BarcodeScanData> ReadBarcodeValAsync()
    {
        Logger.Debug("ReadBarcodeValAsync");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // Two commands in a row, lower then upper, and both results go into one BarcodeScanData.
        var lowerData = await client.ReadBarcodeValData(BarcodeValObservation.Which.Lower);
        var upperData = await client.ReadBarcodeValData(BarcodeValObservation.Which.Upper);

        return new BarcodeScanData(lowerData, upperData);
    }

    public Task<BarcodeTimeObservation> ReadBarcodeTimeAsync()
    {
        Logger.Debug("ReadBarcodeTimeAsync");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // A plain read through a new scanner client.
        return client.ReadBarcodeTimeData();
    }

    public Task<TimeSpan> ReadTachLogEpochAsync()
    {
        Logger.Debug("ReadTachLogEpochAsync");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // The scanner client returns the epoch already as a TimeSpan.
        return client.ReadTachLogEpoch();
    }

    public Task<ScanMetrics> ReadScanMetricsAsync()
    {
        Logger.Debug("ReadScanMetricsAsync");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // A plain read through a new scanner client.
        return client.ReadScanMetrics();
    }

    public async Task<ReturnCode> SetValidationData(SensorName sensorName, Wavelength wavelength,
        ushort[] data)
    {
        // The data array goes to the log template as is; nothing here checks its length.
        Logger.Debug("SetValidationData: {SensorName} {Wavelength} {Data}", sensorName, wavelength, data);
        var client = new ScannerClient(_streamDevice, _streamLock);
        return await client.SetValidationData(sensorName, wavelength, data);
    }

    public Task<ReturnCode> SetBarcodeValidationData(BarcodeValObservation.Which which, ushort[] data)
    {
        Logger.Debug("SetBarcodeValidationData: {Which} {Data}", which, data);
        var client = new ScannerClient(_streamDevice, _streamLock);
        // The selector and data are forwarded unchanged.
        return client.SetBarcodeValidationData(which, data);
    }

    public async Task<ReturnCode> PerformMockValidation(int tachLength)
    {
        Logger.Debug("PerformMockValidation: {TachLength}", tachLength);
        var client = new ScannerClient(_streamDevice, _streamLock);
        // The tach length is forwarded unchanged.
        return await client.PerformMockValidation(tachLength);
    }

    public async Task<ErrorDetail> GetErrorDetail()
    {
        Logger.Debug("GetErrorDetail");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // Error detail comes from the scanner client's validation debug error log.
        return await client.GetValidationDebugErrorLog();
    }

    public async Task<byte> GetTpackClassCount()
    {
        Logger.Debug("GetTpackClassCount");
        var client = new ScannerClient(_streamDevice, _streamLock);
        return await client.GetTpackClassCount();
    }

    public async Task<byte> GetResultHistoryCount()
    {
        Logger.Debug("GetResultHistoryCount");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // The count can bound the index passed to GetResultHistory; this class does not check that
        // index.
        return await client.GetResultHistoryCount();
    }

    public async Task<ClfResult> GetResultHistory(byte index)
    {
        Logger.Debug("GetResultHistory");
        var client = new ScannerClient(_streamDevice, _streamLock);
        // The index goes to the scanner client without a range check.
        return await client.GetResultHistory(index);
    }

    public async Task<BillNames> ReadBillNamesAsync()
    {
        Logger.Debug("ReadBillNamesAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // A null result becomes an empty BillNames, so callers never get null.
        return await configClient.ReadBillNamesAsync() ?? new BillNames();
    }

    public async Task<ReturnCode> SetGhostModeConfigurationAsync(GhostModeConfiguration config)
    {
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The ghost-mode config goes to the scanner client unchanged.
        return await scannerClient.SetGhostModeAsync(config);
    }

    public async Task<BillIdEnableMasks> GetBillDisableList()
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The masks are read through a new config client.
        return await configClient.GetBillDisableList();
    }

    public async Task<ReturnCode> SetBillDisableList(IEnumerable<BillIdEnableMask> billEnableMasks)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The mask sequence is passed without being enumerated or copied here.
        return await configClient.SetBillDisableList(billEnableMasks);
    }

    public async Task<string> GetMriFromBillId(BillId billId)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The bill id is forwarded unchanged.
        return await configClient.GetMriFromBillId(billId);
    }

    public async Task<byte> GetSlotCount()
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The slot count can bound the slot arguments of GetMriBySlot and GetBillIdBySlot; neither
        // method checks it.
        return await configClient.GetSlotCount();
    }

    public async Task<string> GetMriBySlot(byte slot)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return await configClient.GetMriBySlot(slot);
    }

    public Task<ReturnCode> SetBabAcceptanceMask(byte index, ushort mask)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The index and mask are forwarded unchanged.
        return configClient.SetBabAcceptanceMask(index, mask);
    }

    public async Task<BillId> GetBillIdBySlot(byte slot)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        return await configClient.GetBillIdBySlot(slot);
    }

    public async Task<Entitlement> ReadEntitlementAsync(EntitlementTypes type)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The entitlement type is forwarded unchanged.
        return await configClient.ReadEntitlement(type);
    }

    public async Task<ReturnCode> WriteEntitlementAsync(EntitlementTypes type, Entitlement entitlement)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // Always try to read the UUID
        await ReadUniqueIdAsync();
        // Writes the type argument into the caller's entitlement object, so its base struct's type
        // byte always matches the type being written.
        entitlement.EntitlementBaseStruct.Type = (byte)type;
        return await configClient.WriteEntitlement(type, entitlement);
    }

    public async Task<ReturnCode> DeleteEntitlementAsync(EntitlementTypes type)
    {
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // The entitlement type is forwarded unchanged.
        return await configClient.DeleteEntitlement(type);
    }
    
    public async Task<uint> CycleStackerMotorAsync()
    {
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        // The scanner client's unsigned result is returned unchanged.
        return await scannerClient.CycleStackerMotorAsync();
    }

    public async Task<ReturnCode> ToggleValLedsAsync(short time, bool[] leds)
    {
        // Converts each flag to one byte, 1 for true and 0 for false, keeping order and length.
        // For example, [true, false, true] becomes [1, 0, 1].
        var ledsByte = new byte[leds.Length];
        for(var i = 0; i < leds.Length; i++)
        {
            ledsByte[i] = (byte)(leds[i] ? 1 : 0);
        }
        var scannerClient = new ScannerClient(_streamDevice, _streamLock);
        return await scannerClient.ToggleValLed(time, ledsByte);
    }

    #endregion

    #region Command wrappers and utilities

    public async Task<Revlev> GetBootloaderRevisionAsync()
    {
        Logger.Debug("GetBootloaderRevisionAsync");
        var configClient = new ConfigClient(_streamDevice, _streamLock);
        // A null bootloader revision is returned as a default Revlev.
        return await configClient.ReadBootloaderRevisionAsync() ?? new Revlev();
    }

    /// <summary>
    /// Raw bootloader commands exist only in bootloader mode (<see cref="PlatinumBootloader"/>);
    /// in application mode there is no reply, so this returns default.
    /// </summary>
    public T Write<T>(byte cmd, params byte[] args) where T : IParseable => default;

    public async Task<string> ReadUniqueIdAsync()
    {
        // Returns an empty string when the hardware info is null or its Uuid is null.
        return (await ReadHardwareInfoAsync())?.Uuid ?? string.Empty;
    }

    /// <summary>
    ///     Closes the communication with the Platinum Acceptor. No new commands may be sent after calling this.
    /// </summary>
    public void Dispose()
    {
        Logger.Debug("Disposing {Name}", nameof(PlatinumAcceptor));
        // The listener is stopped only while a subscription is active. Event handlers stay
        // registered on the listener.
        if (IsPubsubEnabled)
        {
            _eventListener.Stop();
        }

        // The stream device is disposed first, then the event device.
        _streamDevice.Dispose();
        _eventDevice.Dispose();
    }

    #endregion

    /// <summary>
    /// Used by AutoCalibrateAsync to pass each Cal event, with its publisher, to the caller as it
    /// arrives.
    /// </summary>
    public delegate void EventCallback(Publishers publisher, BaseEvent? @event);
}
