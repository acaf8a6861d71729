using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Pubsub;

namespace ZenvoVo.Platinum.Client;


/// <summary>
/// Class which is responsible for listening to events which has been published by the firmware.
/// </summary>
internal class EventListener : IDisposable
{
    /// <summary>
    /// The listener shares the stream lock with the bulk clients, so each poll holds the device
    /// exclusively for up to one read timeout.
    /// </summary>
    private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

    private readonly IPlatinumBulkDevice _device;
    private CancellationTokenSource? _tokenSource;
    private readonly object _sync = new();
    private Task? _pollingTask;
    private volatile bool _isRunning;
    private readonly AsyncLock _streamLock;

    /// <summary>
    /// Client event handler which provides the events as they are received.
    /// </summary>
    public event EventHandler<BaseEvent?>? OnPubsubEvent;

    public bool HasSubscribers => OnPubsubEvent != null;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="device">The Platinum device.</param>
    /// <param name="streamLock">The io lock.</param>
    public EventListener(IPlatinumBulkDevice device, AsyncLock streamLock)
    {
        Ensure.IsNotNull(nameof(device), device);
        Ensure.IsNotNull(nameof(streamLock), streamLock);

        _device = device;
        _streamLock = streamLock;
    }

    /// <summary>
    /// Launches the client polling task in the background.
    /// </summary>
    public void Start()
    {
        Logger.Debug("Starting event listener");
        lock (_sync)
        {
            // Start is idempotent: a second call while running does nothing.
            if (_isRunning)
            {
                Logger.Debug("Event listener is running, abort");
                return;
            }

            _tokenSource = new CancellationTokenSource();
            // LongRunning asks for a dedicated thread; Unwrap makes the stored task complete when
            // the async loop finishes, not when it first awaits.
            _pollingTask = Task.Factory.StartNew(PollingLoop, _tokenSource.Token,
                TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
            _isRunning = true;
        }

        Logger.Debug("Event listener started");
    }

    /// <summary>
    /// Attempts to stop the polling task.
    /// </summary>
    public void Stop()
    {
        Logger.Debug("Stopping event listener");
        lock (_sync)
        {
            if (!_isRunning)
            {
                Logger.Debug("Event listener is not running, abort");
                return;
            }

            _tokenSource?.Cancel();

            // This blocks the caller until the loop sees cancellation, which can take up to one
            // read timeout plus the delay, about 600 ms, or longer while waiting for the lock.
            _pollingTask?.Wait();
            _pollingTask = null;

            _isRunning = false;
        }

        Logger.Debug("Event listener stopped");
    }

    /// <summary>
    /// The polling loop reading from the Platinum device and parsing the received payload.
    /// </summary>
    /// <returns>A Task.</returns>
    private async Task PollingLoop()
    {
        var readTimeout = TimeSpan.FromMilliseconds(300);
        var delay = TimeSpan.FromMilliseconds(300);

        // Cancellation is only checked here, so an in-flight read or delay is not interrupted.
        while (_tokenSource is { IsCancellationRequested: false })
        {
            using (await _streamLock.LockAsync().ConfigureAwait(false))
            {
                // A closed device ends the loop for good; _isRunning stays true until Stop is
                // called.
                if (!_device.IsOpen)
                {
                    Logger.Warn("Lost connection to device, aborting event listener");
                    break;
                }

                try
                {
                    // Any response that is not an event is read and dropped.
                    var message = _device.ReadServerResponse(readTimeout);
                    if (message.PlatinumAck == PlatinumAcks.Evt)
                    {
                        // The event payload starts with a 2-byte subscription (publisher) id and
                        // a 2-byte event id; a payload shorter than 4 bytes throws here and is
                        // logged below.
                        var subId = BitConverter.ToUInt16(message.Payload, 0);
                        var eventId = BitConverter.ToUInt16(message.Payload, 2);
                        var payload = Array.Empty<byte>();
                        if (message.Payload.Length > 4)
                        {
                            // The rest of the payload is the event data
                            payload = message.Payload.Skip(4).ToArray();
                        }

                        var baseEvent = BaseEvent.New(subId, eventId, payload);
                        if (baseEvent is not null)
                        {
                            // Handlers run on the polling thread while the stream lock is held, so
                            // a slow handler delays all other device I/O.
                            OnPubsubEvent?.Invoke(this, baseEvent);
                        }
                        else
                        {
                            Logger.Error("Failed to parse event: {Payload}",
                                payload.ByteArrayToHexString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to read event response");
                }
            }

            // The delay runs outside the lock so other clients can use the device between polls.
            await Task.Delay(delay).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Disposes the client.
    /// </summary>
    public void Dispose()
    {
        Stop();
        // Dispose also disposes the device, which is shared with the clients built on it.
        _device.Dispose();
    }
}
