using MahApps.Metro.Controls.Dialogs;
using NLog;
using PlatinumTools.Controls;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using PlatinumTools.Properties;
using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Protocol;

using Log = NLog.Logger;

namespace PlatinumTools.ViewModels;

/// <summary>
/// Viewmodel for the flash update screen
/// </summary>
public class FlashUpdateScreenViewModel : ObservableModel, IProgressMonitor, ISubscriber<DeviceNotificationEvent>, IDisposable
{
	private double _updateProgressPercent;
	private double _writeProgressPercent;
	private string _flashUpdateMessage = string.Empty;
	private bool _isOnWritingStage;
	private string _currentFirmware = string.Empty;
	private string _currentTable = string.Empty;
	private FlashWriteProgressHelper? _flashWriteProgressHelper;
	/// <summary>
	/// Shared by the write-stage progress estimate and the exclusive flash call, so the fake
	/// progress spans the same window as the timeout.
	/// </summary>
	private readonly TimeSpan _flashTimeout = TimeSpan.FromSeconds(60);
	private readonly SemaphoreSlim _flashUpdateSem;
	private readonly DragOrBrowseLoaderControl _dragOrBrowseLoaderControl;
	private static readonly Log Log = LogManager.GetCurrentClassLogger();

	private record FlashUpdateContainer(string FirmwareVersion, string TableVersion);

	/// <summary>
	/// Initializes a new instance of the <see cref="FlashUpdateScreenViewModel" /> class.
	/// </summary>
	/// <param name="dragOrBrowseLoaderControl">The drag or browse loader control.</param>
	public FlashUpdateScreenViewModel(DragOrBrowseLoaderControl dragOrBrowseLoaderControl)
	{
		// Ensure the control exists because it is disabled and re-enabled around every flash.
		Ensure.IsNotNull(dragOrBrowseLoaderControl);

		this._dragOrBrowseLoaderControl = dragOrBrowseLoaderControl;
		this._flashUpdateSem = new SemaphoreSlim(1, 1);
	}

	/// <summary>
	/// Gets or sets the update progress percent.
	/// </summary>
	/// <value>
	/// The update progress percent.
	/// </value>
	public double UpdateProgressPercent
	{
		get => this._updateProgressPercent;
		set => this.SetProperty(ref this._updateProgressPercent, value);
	}

	/// <summary>
	/// Gets or sets the write progress percent.
	/// </summary>
	/// <value>
	/// The write progress percent.
	/// </value>
	public double WriteProgressPercent
	{
		get => this._writeProgressPercent;
		set => this.SetProperty(ref this._writeProgressPercent, value);
	}

	/// <summary>
	/// Gets or sets the flash update message.
	/// </summary>
	/// <value>
	/// The flash update message.
	/// </value>
	public string FlashUpdateMessage
	{
		get => this._flashUpdateMessage;
		set => this.SetProperty(ref this._flashUpdateMessage, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance is on writing firmware.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is on writing firmware; otherwise, <c>false</c>.
	/// </value>
	public bool IsOnWritingFirmware
	{
		get => this._isOnWritingStage;
		set => this.SetProperty(ref this._isOnWritingStage, value);
	}

	/// <summary>
	/// Gets or sets the current firmware in display string format.
	/// </summary>
	/// <value>
	/// The current firmware.
	/// </value>
	public string CurrentFirmware
	{
		get => this._currentFirmware;
		set => this.SetProperty(ref this._currentFirmware, value);
	}

	/// <summary>
	/// Gets or sets the current table in display string format.
	/// </summary>
	/// <value>
	/// The current table.
	/// </value>
	public string CurrentTable
	{
		get => this._currentTable;
		set => this.SetProperty(ref this._currentTable, value);
	}

	/// <summary>
	/// Flash updates asynchronously.
	/// </summary>
	/// <param name="filePath">The file path.</param>
	public Task<ReturnCode> FlashUpdateAsync(string filePath)
	{
		return this.FlashUpdateAsyncImpl(filePath);
	}

	/// <summary>
	/// Does the state reset on flash update.
	/// </summary>
	public void ResetFlashUpdateState()
	{
		this.UpdateProgressPercent = 0;
		this.WriteProgressPercent = 0;
		this.IsOnWritingFirmware = false;
		this.FlashUpdateMessage = string.Empty;
	}

	private async Task<ReturnCode> FlashUpdateAsyncImpl(string filePath)
	{
		// A zero timeout makes a second concurrent flash return Busy immediately instead of
		// queueing behind the first.
		if (!await this._flashUpdateSem.WaitAsync(TimeSpan.Zero))
		{
			return ReturnCode.Busy;
		}

		var acceptor = ConnectionManager.Instance.SelectedDevice?.GetDevice();
		if (acceptor == null)
		{
			// Early exits before the try block must release the semaphore themselves, since the
			// finally below does not cover them.
			this._flashUpdateSem.Release();
			return ReturnCode.NoDevice;
		}

		// Only firmware older than 0.103.0 is queried for a bootloader; a null firmware revision
		// skips the check entirely.
		var deviceBootloaderMissing = acceptor.FirmwareRevision != null && acceptor.FirmwareRevision < new Revlev("0.103.0");
		if (deviceBootloaderMissing)
		{
			try
			{
				deviceBootloaderMissing = (await acceptor.GetBootloaderRevisionAsync()).IsDefault();
			}
			catch
			{
				// A failed query is outside the try below, so it releases the semaphore itself.
				this._flashUpdateSem.Release();
				throw;
			}
			if (deviceBootloaderMissing)
			{
				this.ReportFailure("Device does not have a bootloader");
				this._flashUpdateSem.Release();
				return ReturnCode.Error;
			}
		}

		try
		{
			// The loader control stays disabled for the whole flash and is re-enabled in finally
			// even when the flash throws.
			this._dragOrBrowseLoaderControl.IsEnabled = false;

			await this.ReadFirmwareInformation();
			Log.Info("Current firmware: {CurrentFirmware}", this.CurrentFirmware);
			Log.Info("Flash updating to {Path}", filePath);
			// Reset after reading firmware so progress and message start from zero for this
			// attempt.
			this.ResetFlashUpdateState();

			var binaryFile = BinaryFile.From(filePath);
			// Created per flash so its start time marks the beginning of the upload; the write
			// stage estimate subtracts elapsed upload time from it.
			this._flashWriteProgressHelper = new(this._flashTimeout);
			return await ExclusiveFlashUpdate.Instance.FlashUpdateAsync(acceptor, binaryFile, ConnectionManager.Instance, this, this._flashTimeout);
		}
		finally
		{
			this._flashUpdateSem.Release();

			// dragOrBrowse cant do what it needs to while this is running...
			this._dragOrBrowseLoaderControl.IsEnabled = true;
		}
	}

	/// <summary>
	/// Reports the progress.
	/// </summary>
	/// <param name="progress">The progress.</param>
	public void ReportProgress(double progress)
	{
		this.DoOnUiThread(() =>
		{
			// One progress callback feeds two bars: before the write stage it drives the update
			// bar, after it the write bar.
			if (this.IsOnWritingFirmware)
			{
				this.WriteProgressPercent = progress;
			}
			else
			{
				this.UpdateProgressPercent = progress;
			}
			return Task.CompletedTask;
		});
	}

	/// <summary>
	/// Reports the failure.
	/// </summary>
	/// <param name="format">The format.</param>
	/// <param name="args">The arguments.</param>
	public void ReportFailure(string format, params object[] args)
	{
		var message = string.Format(format, args);
		Log.Error(message);
		this.DoOnUiThread(() =>
		{
			this.FlashUpdateMessage = message;
			this.IsOnWritingFirmware = false;

			ShowModalMessageEvent modalError = new(Resources.ERROR, message, MessageDialogStyle.Affirmative);
			PubSubManager.Instance.Notify(modalError);
			return Task.CompletedTask;
		});
	}

	/// <summary>
	/// Reports the message.
	/// </summary>
	/// <param name="format">The format.</param>
	/// <param name="args">The arguments.</param>
	public void ReportMessage(string format, params object[] args)
	{
		var message = string.Format(format, args);
		Log.Info(message);
		this.DoOnUiThread(() =>
		{
			this.FlashUpdateMessage = message;

			if (this._flashWriteProgressHelper != null)
			{
				// Stage changes are detected by matching message text, so changing the wording of
				// these messages breaks the write-progress display.
				if (message.Contains("Applying Update"))
				{
					this.IsOnWritingFirmware = true;

					// start fake timer for the write progress (no direct progress reports from device)
					_ = Task.Run(async () =>
					{
						await this._flashWriteProgressHelper.StartWriteStage(this);
					});
				}
				else if (message.Contains("Update Complete"))
				{
					this.IsOnWritingFirmware = false;
					this.WriteProgressPercent = 1.0;

					// This will stop the timer
					this._flashWriteProgressHelper.IsRunning = false;
				}
			}

			return Task.CompletedTask;
		});
	}

	public void Receive(DeviceNotificationEvent eventData)
	{
		if (eventData.EventType == DeviceEventType.Attached)
		{
			// Runs off the UI thread; results are marshalled back through SetDeviceState.
			Task.Run(this.ReadFirmwareInformation);
		}
	}

	/// <summary>
	/// Reads current device firmware and table information.
	/// </summary>
	public async Task ReadFirmwareInformation()
	{
		string firmwareVersion = Resources.DISCONNECTED;
		string tableVersion = Resources.DISCONNECTED;
		IPlatinumAcceptor? device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
		if (device != null)
		{
			Revlev? firmwareRevlev = await device.GetFirmwareRevisionAsync();
			firmwareVersion = firmwareRevlev?.ToString() ?? firmwareVersion;

			if (device is PlatinumAcceptor platinum)
			{
				TableInformation tableInfo = await platinum.ReadTableInfoAsync();
				tableVersion = tableInfo?.ToString() ?? tableVersion;
			}
			else
			{
				// Only a PlatinumAcceptor has a table; other devices show none rather than
				// disconnected.
				tableVersion = Resources.NONE;
			}
		}
		var container = new FlashUpdateContainer(
			FirmwareVersion: firmwareVersion,
			TableVersion: tableVersion);
		this.SetDeviceState(container);
	}

	private void SetDeviceState(FlashUpdateContainer container)
	{
		this.DoOnUiThread(() =>
		{
			this.CurrentFirmware = container.FirmwareVersion;
			this.CurrentTable = container.TableVersion;
			return Task.CompletedTask;
		});
	}

	/// <summary>
	/// Disposes the internal states of the viewmodel
	/// </summary>
	public void Dispose()
	{
		// Disposing does not unsubscribe; DisableDeviceNotifications must be called separately.
		GC.SuppressFinalize(this);
		this._flashUpdateSem.Dispose();
	}

	public void EnableDeviceNotifications()
	{
		Log.Debug("enabling device notification handling");
		PubSubManager.Instance.Subscribe(this);
	}

	public void DisableDeviceNotifications()
	{
		Log.Debug("disabling device notification handling");
		PubSubManager.Instance.Unsubscribe(this);
	}
}
