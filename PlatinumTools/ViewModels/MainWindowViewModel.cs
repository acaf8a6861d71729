/*
 * Builds the main window title from the app name, the app version and the access level read from
 * Authorizer. It applies the title and the level together on the UI thread.
 */
using NLog;
using PlatinumTools.Models;
using PlatinumTools.Properties;
using ZenvoVo.Dongle;

using Log = NLog.Logger;

namespace PlatinumTools.ViewModels;

public class MainWindowViewModel : ObservableModel
{
	private string _title;
	private ToolsModes _accessMode;

	private record WindowStateContainer(string Title, ToolsModes AccessMode);

	public MainWindowViewModel()
	{
		this._title = Resources.APP_NAME;
	}

	public string Title
	{
		get => this._title;
		set => this.SetProperty(ref this._title, value);
	}

	public ToolsModes AccessMode
	{
		get => this._accessMode;
		set => this.SetProperty(ref this._accessMode, value);
	}

	public async Task LoadDynamicData()
	{
		// Title holds the app name from the constructor, so a first call gives the name, a space
		// and the version.
		string appTitle = this.Title + " " + App.Version;

		ToolsModes accessLevel = await Authorizer.GetAccessLevel(refresh: true);
		// An access level without a case here adds no suffix and keeps the plain name and version.
		switch (accessLevel)
		{
			case ToolsModes.FactoryMode:
				appTitle += " - Factory Mode";
				break;

			case ToolsModes.ServiceCenterMode:
				appTitle += " - Service Center Mode";
				break;

			case ToolsModes.DeveloperMode:
				appTitle += " - Developer Mode";
				break;
		}

		var container = new WindowStateContainer(appTitle, accessLevel);
		SetState(container);
	}

	private void SetState(WindowStateContainer state)
	{
		this.DoOnUiThread(() =>
		{
			this.Title = state.Title;
			this.AccessMode = state.AccessMode;
		});
	}
}
