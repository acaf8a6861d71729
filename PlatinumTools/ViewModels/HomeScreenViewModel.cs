/*
 * Asks the selected device for its state and shows it on the home screen as an image and a list of
 * error strings. QueryDevice picks what to show: no device gives the wireframe image with no
 * errors and returns NoDevice, and an acceptor gives the full-frame image with its error messages.
 * A bootloader or any other device type gives the full-frame image with no errors. SetDeviceState
 * then publishes an Updated notification and applies the result on the UI thread.
 */
using System.Collections.ObjectModel;
using NLog;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using ZenvoVo.Core;
using ZenvoVo.Platinum;

using Log = NLog.Logger;

namespace PlatinumTools.ViewModels;

public class HomeScreenViewModel : ObservableModel
{
	private static readonly Log Log = LogManager.GetCurrentClassLogger();

	private const string WireFrame = "pack://application:,,,/Resources/platinum_wireframe.png";
	private static readonly string FullFrame = "pack://application:,,,/Resources/platinum_fullframe.png";

	private string _imageUri = WireFrame;

	/// <summary>
	/// ImageUri defaults to the full-frame image, and only Disconnected sets it to the wireframe.
	/// The errors are copied into a new list when the container is built.
	/// </summary>
	internal class HomeScreenContainer(IEnumerable<string> errors)
	{
		public string ImageUri { get; private init; } = FullFrame;
		public IEnumerable<string> ErrorsList { get; } = new List<string>(errors);

		public static HomeScreenContainer Disconnected => new(Enumerable.Empty<string>()) { ImageUri = WireFrame };
	}

	public HomeScreenViewModel()
	{
		this.ErrorList = new();
	}

	public ObservableCollection<string> ErrorList { get; }

	public string ImageUri
	{
		get => this._imageUri;
		set => this.SetProperty(ref this._imageUri, value);
	}

	public async Task<ReturnCode> QueryDevice()
	{
		var activeDevice = ConnectionManager.Instance.SelectedDevice?.GetDevice();

		if (activeDevice == null)
		{
			SetDeviceState(HomeScreenContainer.Disconnected);
			return ReturnCode.NoDevice;
		}

		// Only PlatinumAcceptor is queried for errors. A null message becomes an empty string, so
		// every error returned still appears as a list entry.
		HomeScreenContainer container = activeDevice switch
		{
			// Handled by control
			PlatinumAcceptor acceptor =>
				new(
					(await acceptor.GetErrorsAsync())
						.Select(e => e.Message ?? string.Empty)),

#pragma warning disable CA1506 // Is just a type check and a Select
			PlatinumBootloader =>
				new(Enumerable.Empty<string>()),
#pragma warning restore CA1506

			_ => new(Enumerable.Empty<string>()),
		};

		SetDeviceState(container);
		return ReturnCode.Success;
	}

	private void SetDeviceState(HomeScreenContainer container)
	{
		Ensure.IsNotNull(container);

		// Every state change, including disconnect, publishes Updated before the UI
		// update.
		DeviceEventType eventType = DeviceEventType.Updated;
		DeviceNotificationEvent info = new(eventType, string.Empty, string.Empty);
		PubSubManager.Instance.Notify(info);

		this.DoOnUiThread(() =>
		{
			this.ImageUri = container.ImageUri;
			// Clearing first makes each state replace the previous errors rather than add to them.
			// The disconnected container leaves the list empty.
			this.ErrorList.Clear();
			foreach (string err in container.ErrorsList)
			{
				this.ErrorList.Add(err);
			}

			return Task.CompletedTask;
		});
	}
}
