using MahApps.Metro.Controls.Dialogs;
using NLog;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using PlatinumTools.Utilities;
using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

using Log = NLog.Logger;

namespace PlatinumTools.ViewModels;

/// <summary>
/// Viewmodel for the entitlements screen
/// </summary>
/// <seealso cref="ObservableModel" />
public class EntitlementsScreenViewModel : ObservableModel
{
	private readonly ConnectionManager _connectionManager;
	private readonly EntitlementManager _entitlementManager;
	private ZenvoVo.Platinum.PlatinumAcceptor? _device;
	private bool _hasPermission;
	private static readonly Log Log = LogManager.GetCurrentClassLogger();
	private ServiceCenterUtility? _serviceCenterUtility;

	/// <summary>
	/// Gets the entitlement manager.
	/// </summary>
	public EntitlementManager EntitlementManager => this._entitlementManager;

	/// <summary>
	/// Gets a value indicating whether this instance has user-auth permission.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance has user-auth permission; otherwise, <c>false</c>.
	/// </value>
	public bool HasPermission
	{
		get => this._hasPermission;
		private set => this.SetProperty(ref this._hasPermission, value);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="EntitlementsScreenViewModel" /> class.
	/// </summary>
	public EntitlementsScreenViewModel()
	{
		this._connectionManager = ConnectionManager.Instance;
		// shouldn't be null
		this._device = this._connectionManager.SelectedDevice?.GetDevice() as ZenvoVo.Platinum.PlatinumAcceptor;
		this._entitlementManager = EntitlementManager.Instance;
		// The service center utility is only assigned after this one-second delay, so
		// SetHasPermission and CheckKey can meet a null _serviceCenterUtility if called sooner.
		Task.Delay(1000).ContinueWith(_ =>
		{
			this._serviceCenterUtility = ServiceCenterUtility.Instance;
			this.RefreshDevice();
		});
		// This logs the field's initial value; HasPermission is only set later by the delayed
		// RefreshDevice.
		Log.Info("EntitlementsScreenViewModel created: User-Authed: {0}", _hasPermission);
	}

	/// <summary>
	/// Saves the entitlements asynchronously.
	/// </summary>
	/// <returns>The result code of the operation.</returns>
	public async Task<ReturnCode> SaveEntitlements()
	{
		if (this._device == null)
		{
			this.RefreshDevice();
		}

		// sorry this is extra but I don't trust that enough people know when to care...
		if (!await CheckKey())
		{
			Log.Error("Service center is restricted, cannot save entitlements");
			// A missing key is reported as Busy, not as an error code, so callers see the same
			// result as an in-progress operation.
			return ReturnCode.Busy;
		}

		// shoudl never be null based on all the checks at the end of the flow. if it is we shoudl still let it through to that the manager can give the right error if that comes up
		return await this._entitlementManager.SaveEntitlements(this._device);
	}

	private void RefreshDevice()
	{
		// The returned task is not awaited, so HasPermission may update after the device field
		// below is already reassigned.
		this.SetHasPermission(false);
		this._device = this._connectionManager.SelectedDevice?.GetDevice() as ZenvoVo.Platinum.PlatinumAcceptor;
	}


	private async Task SetHasPermission(bool refresh)
	{
		this.HasPermission = await this._serviceCenterUtility.HasAccess(refresh);
	}

	/// <summary>
	/// Deletes the entitlement asynchronously.
	/// </summary>
	/// <param name="entitlement">The entitlement.</param>
	public async Task DeleteEntitlement(EntitlementTypes entitlement)
	{
		if (this._device == null)
		{
			this.RefreshDevice();
		}

		// After RefreshDevice the device can still be null when no acceptor is selected, which
		// is shown as a failed delete.
		switch (this._device is null ? ReturnCode.NoDevice : await this._device.DeleteEntitlementAsync(entitlement))
		{
			case ReturnCode.Success:
				ShowModalMessageEvent eventMessage = new(
						"Success",
						"Entitlement deleted successfully",
						MessageDialogStyle.Affirmative);
				PubSubManager.Instance.Notify(eventMessage);
				Log.Info("Entitlement deleted successfully");
				break;
			// Every non-success return code is shown to the user as the same generic delete
			// failure.
			default:
				ShowModalMessageEvent error = new(
						"Error",
						"Entitlement failed to delete",
						MessageDialogStyle.Affirmative);
				PubSubManager.Instance.Notify(error);
				Log.Error("Entitlement failed to delete");
				break;
		}
	}

	/// <summary>
	/// Loads the entitlements asynchronously.
	/// </summary>
	public async Task LoadEntitlements()
	{
		if (this._device == null)
		{
			this.RefreshDevice();
		}

		Log.Info("Loading entitlements into manager");
		// The device may still be null here; the manager receives it as is.
		await this._entitlementManager.LoadEntitlements(this._device);
	}

	/// <summary>
	/// Gets the entitlements.
	/// </summary>
	public IEnumerable<Entitlement> GetEntitlements()
	{
		Log.Info("Getting entitlements from manager");
		return this._entitlementManager.GetEntitlements();
	}

	/// <summary>
	/// Determines whether connected device is ready.
	/// </summary>
	/// <returns>
	///   <c>true</c> if connected device is ready; otherwise, <c>false</c>.
	/// </returns>
	public bool IsDeviceReady()
	{
		// A device that is present but not ready also triggers a refresh, so a later call can pick
		// up a newly selected device.
		if (this._device == null || !this._device.IsDeviceReady)
		{
			this.RefreshDevice();
			return false;
		}
		return this._device.IsDeviceReady;
	}

	private async Task<bool> CheckKey()
	{
		Log.Info("Obtaining key");
		// A null key is the only signal of restricted access; any non-null key passes.
		if (await _serviceCenterUtility!.GetHmacKey() == null)
		{
			ShowModalMessageEvent eventMessage = new(
					"Service Center Restricted",
					"Service center is restricted, cannot save entitlements",
					MessageDialogStyle.Affirmative);
			PubSubManager.Instance.Notify(eventMessage);
			return false;
		}
		Log.Info("Key retrieved successfully");
		return true;
	}
}
