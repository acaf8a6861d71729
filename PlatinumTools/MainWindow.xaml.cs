/*
 * The main window starts the device library and connection manager, hosts the menu, shows modal
 * messages and runs a background device poll. The constructor initialises the library, access
 * level and connection manager before it builds the XAML and binds the view model. On load it
 * starts the view model's data load on a pool thread, attaches the menu handlers, subscribes to
 * modal-message events and starts a poll that every 3 seconds lets ScreenContainer poll the device
 * unless a flash update holds the exclusive lock. The configuration handlers read the selected
 * device's configuration into a JSON or binary file, or parse a file and write it back once its
 * country build matches the device. Closing saves settings and cancels the token source shared by
 * the data load and the poll loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using AutoUpdaterDotNET;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using PlatinumTools.Controls;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using PlatinumTools.Properties;
using PlatinumTools.Utilities;
using PlatinumTools.ViewModels;
using PlatinumTools.Views;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Configuration;

namespace PlatinumTools;

public partial class MainWindow : ISubscriber<ShowModalMessageEvent>
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    private readonly MainWindowViewModel _viewModel;
    /// <summary>
    /// Holds the title and message of each dialog currently open, so that Receive can skip a repeat
    /// of a message still on screen; a ConcurrentBag keeps no order, so peek and take each return
    /// any one entry.
    /// </summary>
    private ConcurrentBag<(string, string)> _messageQueue = new ConcurrentBag<(string, string)>();
    /// <summary>
    /// Its token goes to the dynamic-data task and to the polling loop, and MainWindow_OnClosing
    /// cancels it.
    /// </summary>
    private readonly CancellationTokenSource _abortOperationCts = new CancellationTokenSource();

    public MainWindow()
    {
        // These three calls run before InitializeComponent, so the XAML and the view model are
        // built only after the connection manager has been initialised.
        Library.Init();
        Authorizer.GetAccessLevel(false);
        ConnectionManager.Instance.Init();
        InitializeComponent();
        _viewModel = new MainWindowViewModel();
        DataContext = _viewModel;
        Height = 720;
        Width = 1280;
        // This keeps 1280×720 when the work area is under 1920 wide or 1005 high; for example, a
        // 1366×728 work area passes the first test.
        SetScreenSize();
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    private void SetScreenSize()
    {
        Rect desktopWorkingArea = SystemParameters.WorkArea;
        var desktopHeight = desktopWorkingArea.Height;
        var desktopWidth = desktopWorkingArea.Width;
        if (desktopWidth < 1920 || desktopHeight < 1005)
        {
            Height = 720;
            Width = 1280;
        }
    }

    public void BringToForeground()
    {
        // A minimised or hidden window is shown again and restored before it is activated.
        if (WindowState == WindowState.Minimized || Visibility == Visibility.Hidden)
        {
            Show();
            WindowState = WindowState.Normal;
        }

        Activate();
        // Setting Topmost on and then straight off raises the window above the others without
        // leaving it pinned on top.
        Topmost = true;
        Topmost = false;
        Focus();
    }

    private void DoOnUiThread(Action action)
    {
        var dispatcher = Application.Current.Dispatcher;
        // Off the UI thread, BeginInvoke only queues the action, so this method returns before the
        // action runs; on the UI thread the action runs at once.
        if (!dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(action);
            return;
        }

        action();
    }

    private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The token only stops the load if cancellation comes before the task starts;
        // LoadDynamicData is not given the token.
        Task.Run(_viewModel.LoadDynamicData, _abortOperationCts.Token);

        Menu.OnReboot += MenuOnReboot;
        Menu.OnCloneConfigJson += MenuOnCloneConfigJson;
        Menu.OnCloneConfigBinary += MenuOnCloneConfigBinary;
        Menu.OnLoadConfig += MenuOnLoadConfig;
        Menu.OnExit += MenuOnExit;
        Menu.OnDisconnect += MenuOnDisconnect;
        Menu.OnReconnect += MenuOnReconnect;
        Menu.OnShowLogs += MenuOnShowLogs;
        Menu.OnCheckForUpdates += MenuOnCheckForUpdates;
        Menu.OnLicenses += MenuOnLicenses;
        Menu.OnAbout += MenuOnAbout;
        Menu.OnLocateId += MenuOnLocateId;
        Menu.OnGhostMode += MenuOnGhostMode;
        Menu.OnShowDrivers += MenuOnShowDrivers;

        // After subscribing, Receive gets every ShowModalMessageEvent that is published; the ready
        // status and the poll start only once all menu handlers are attached.
        PubSubManager.Instance.Subscribe(this);
        PubSubManager.Instance.Notify(new ShowStatusMessageEvent(Properties.Resources.APPLICATION_READY));
        StartAutoPollingTask();
    }

    public void Receive(ShowModalMessageEvent eventData)
    {
        // Events can come from any thread, so the queue check and the dialog both run on the UI
        // thread.
        DoOnUiThread(() =>
        {
            if (_messageQueue.TryPeek(out var prevMessageData))
            {
                // A message is dropped only when both its title and text equal the peeked entry.
                if (prevMessageData.Item1 == eventData.Title && prevMessageData.Item2 == eventData.Message)
                {
                    return;
                }
            }

            _messageQueue.Add((eventData.Title, eventData.Message));
            // The continuation runs however the dialog task ends, and it removes one entry, which
            // need not be the one added here.
            _ = this.ShowMessageAsync(eventData.Title, eventData.Message).ContinueWith(task =>
            {
                _messageQueue.TryTake(out var _);
                return;
            });
        });
    }

    private void MenuOnReboot(object sender, EventArgs e)
    {
        Log.Debug("handling reboot request");
        var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        // With no device selected, the reboot request is ignored without a message.
        if (device == null) return;
        device.Reboot();
    }

    private async void MenuOnCloneConfigJson(object sender, EventArgs e)
    {
        Log.Debug("handling configuration export request");
        // The file is chosen first, so a cancelled dialog returns before any device is contacted.
        var exportPath = FileHelper.SelectFile("Platinum Config | *json", FileHelper.SelectionMode.Save, "platinum_config.json");
        if (string.IsNullOrEmpty(exportPath)) return;

        var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        if (device == null)
        {
            MessageBox.Show("No device connected");
            return;
        }

        // Only the file write below is inside the try; failures from the device read come back
        // through the null check alone.
        var deviceConfig = await device.ReadConfigurationAsync();
        if (deviceConfig == null)
        {
            MessageBox.Show("Failed to read device configuration");
            return;
        }

        // Newtonsoft writes the configuration object as indented JSON text; the binary export
        // below uses the blob's own Serialize instead.
        var fileContent = Newtonsoft.Json.JsonConvert.SerializeObject(deviceConfig, Newtonsoft.Json.Formatting.Indented);
        try
        {
            await File.WriteAllTextAsync(exportPath, fileContent);
            Log.Info("exported device configuration to {FilePath}", exportPath);
            MessageBox.Show("Exported device configuration to " + exportPath);
        }
        catch (Exception error)
        {
            Log.Error(error, "failed to export device configuration");
            MessageBox.Show("Failed to export device configuration");
        }
    }

    private async void MenuOnCloneConfigBinary(object sender, EventArgs e)
    {
        Log.Debug("handling configuration export request");
        var exportPath = FileHelper.SelectFile("Platinum Config | *plat", FileHelper.SelectionMode.Save, "platinum_config-active.plat");
        if (string.IsNullOrEmpty(exportPath)) return;

        var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        if (device == null)
        {
            MessageBox.Show("No device connected");
            return;
        }

        var deviceConfig = await device.ReadConfigurationAsync();
        if (deviceConfig == null)
        {
            MessageBox.Show("Failed to read device configuration");
            return;
        }

        // This is the same flow as the JSON export, but the bytes come from the configuration's
        // own serialiser and go to a .plat file.
        var fileContent = deviceConfig.Serialize();
        try
        {
            await File.WriteAllBytesAsync(exportPath, fileContent);
            Log.Info("exported device configuration to {FilePath}", exportPath);
            MessageBox.Show("Exported device configuration to " + exportPath);
        }
        catch (Exception error)
        {
            Log.Error(error, "failed to export device configuration");
            MessageBox.Show("Failed to export device configuration");
        }
    }

    private async void MenuOnLoadConfig(object sender, EventArgs e)
    {
        Log.Debug("handling configuration import request");
        // The filter offers both .json and .plat files, and the suggested name is a JSON file.
        var importPath = FileHelper.SelectFile("Platinum Config | *json; *plat", FileHelper.SelectionMode.Open, "platinum_config.json");
        if (string.IsNullOrEmpty(importPath)) return;

        ConfigurationBlob? fileConfig;
        // A JSON file is deserialised straight into a ConfigurationBlob; any other file is read as
        // binary and parsed by the ConfigurationBlob parser.
        if (importPath.IsJsonFile())
        {
            fileConfig = importPath.DeserializeFileAsStream<ConfigurationBlob>();
        }
        else
        {
            var binaryFile = BinaryFile.From(importPath);
            fileConfig = ParserFactory.Instance.Create<ConfigurationBlob>().Parse(binaryFile.GetData());
        }

        // Either path can give null, and that stops the import before the device is touched.
        if (fileConfig == null)
        {
            MessageBox.Show("Failed to read device configuration");
            return;
        }

        var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        if (device == null)
        {
            MessageBox.Show("No device connected");
            return;
        }

        // The device's current configuration is read only to compare its country build with the
        // file.
        var currentConfig = await device.ReadConfigurationAsync();
        if (currentConfig == null)
        {
            MessageBox.Show("Failed to read device configuration");
            return;
        }

        // A file whose FirmCountryBuildEnum differs from the device's is rejected, and both values
        // are shown as country names through FirmwareConverter.
        if (fileConfig.FirmCountryBuildEnum != currentConfig.FirmCountryBuildEnum)
        {
            MessageBox.Show("Current Config: " + FirmwareConverter.ConvertByteToCountry(currentConfig.FirmCountryBuildEnum)
            + " is not compatible with: " + FirmwareConverter.ConvertByteToCountry(fileConfig.FirmCountryBuildEnum));
            return;
        }

        // Only ReturnCode.Success counts as written; any other code shows the failure message.
        var rebootResult = await device.WriteConfigurationAsync(fileConfig);
        if (rebootResult == ReturnCode.Success)
        {
            MessageBox.Show("Successfully wrote configuration to device. Your device is now rebooting.");
        }
        else
        {
            MessageBox.Show("Failed to write configuration to device");
        }
    }

    private void MenuOnExit(object sender, EventArgs e)
    {
        Log.Debug("handling application exit request");
        Close();
    }

    private void MenuOnDisconnect(object sender, EventArgs e)
    {
        Log.Debug("handling device disconnect request");
        // While a flash update holds the exclusive lock, the disconnect is refused and only a
        // warning is logged.
        if (ExclusiveFlashUpdate.Instance.IsLocked)
        {
            Log.Warn("flash update in progress, not going to disconnect");
            return;
        }

        ConnectionManager.Instance.DisconnectCurrentDevice();
    }

    private void MenuOnReconnect(object sender, EventArgs e)
    {
        Log.Debug("handling device reconnect request");
        // ConnectTo is called with no arguments, so the connection manager decides which device to
        // connect to.
        ConnectionManager.Instance.ConnectTo();
    }

    private void MenuOnShowLogs(object sender, EventArgs e)
    {
        Log.Debug("handling show log folder request");
        var targetDataDirectory = new DataDirectory();
        targetDataDirectory.Show();
    }

    private void MenuOnCheckForUpdates(object sender, EventArgs e)
    {
        Log.Debug("handling check for software updates request");
        try
        {
            // Mandatory stays true until the handler finds an update and turns it off.
            AutoUpdater.Mandatory = true;
            // The handler takes itself off after its one result, so each check is handled once.
            AutoUpdater.CheckForUpdateEventHandler? onCheckForUpdate = null;
            onCheckForUpdate = async args =>
            {
                AutoUpdater.CheckForUpdateEvent -= onCheckForUpdate;
                if (args == null)
                {
                    Log.Info("Received null args from autoupdater check");
                    return;
                }

                if (args.IsUpdateAvailable)
                {
                    Log.Info($"Installed version is older than latest version: {args.InstalledVersion} < {args.CurrentVersion}");
                    // When an update exists, the skip button is enabled and Mandatory is turned
                    // off before the form is shown, so the user can dismiss it.
                    AutoUpdater.ShowSkipButton = true;
                    AutoUpdater.Mandatory = false;
                    AutoUpdater.ShowUpdateForm(args);
                }
                else
                {
                    Log.Info("No update available at this time");
                    // Show a dialog or notification to the user no update available
                    await this.ShowMessageAsync(Properties.Resources.HELP_UP_TO_DATE, Properties.Resources.HELP_UPDATE_LATEST);
                }
            };
            AutoUpdater.CheckForUpdateEvent += onCheckForUpdate;
            // Start fetches the update manifest at App.AutoUpdateUrl, and the result arrives
            // through the handler attached above.
            AutoUpdater.Start(App.AutoUpdateUrl);
        }
        catch (Exception error)
        {
            Log.Error(error, "failed to check for software update");
        }
    }

    private async void MenuOnAbout(object sender, EventArgs e)
    {
        Log.Debug("handling show about info request");

        // Shows the version summaries of three assemblies: this app, the one containing Library,
        // and the one containing ZenvoVo.IO.Library.
        var appSummary = AssemblyInformation.GetAssemblySummary(GetType());
        var apiSummary = AssemblyInformation.GetAssemblySummary(typeof(Library));
        var usbSummary = AssemblyInformation.GetAssemblySummary(typeof(ZenvoVo.IO.Library));

        // Each line is a label, a "v" and the assembly summary, and the control shows the text so
        // it can be copied.
        string message = $"APP: v{appSummary}\n" +
                         $"API: v{apiSummary}\n" +
                         $"USB: v{usbSummary}\n";
        await ChildWindowManager.ShowChildWindowAsync(this, new CopyPasteTextControl()
        {
            ContentTitle = Properties.Resources.ABOUT,
            Text = message,
            IsModal = true,
            AllowMove = true,
            CloseByEscape = true,
            ContentFontSize = 24
        }, ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    private async void MenuOnLicenses(object sender, EventArgs e)
    {
        Log.Debug("handling show open source licenses request");
        var licenseContent = ResourceLoader.ReadLicensesText();
        await ChildWindowManager.ShowChildWindowAsync<bool>(this, new CopyPasteTextControl()
        {
            ContentTitle = "Open Source Licenses",
            Text = licenseContent,
            IsModal = true,
            AllowMove = true,
            CloseByEscape = true
        });
    }

    private async void MenuOnLocateId(object sender, EventArgs e)
    {
        Log.Debug("handling locate dongle id request");
        string dgId = Authorizer.DongleId();
        // A null or empty dongle id is shown as the NOT_FOUND resource text.
        dgId = string.IsNullOrEmpty(dgId) ? Properties.Resources.NOT_FOUND : dgId;
        await ChildWindowManager.ShowChildWindowAsync<bool>(this, new CopyPasteTextControl()
        {
            ContentTitle = "Dongle Id",
            Text = dgId,
            IsModal = true,
            AllowMove = true,
            CloseByEscape = true
        });
    }

    /// <summary>
    /// The checked state goes to the selected acceptor, every other ghost-mode field at its
    /// default. With no acceptor selected nothing is sent.
    /// </summary>
    private async void MenuOnGhostMode(object sender, bool enabled)
    {
        Log.Debug("handling ghost mode toggle to state: {State}", enabled);
        var acceptor = ConnectionManager.Instance.SelectedDevice?.GetPlatinumAcceptor();
        if (acceptor == null) return;

        // Only Enabled is set on the new configuration object.
        var result = await acceptor.SetGhostModeConfigurationAsync(new ZenvoVo.Platinum.Protocol.GhostModeConfiguration { Enabled = enabled });
        Log.Info("ghost mode set to {State}: {Result}", enabled, result);
    }

    private async void MenuOnShowDrivers(object sender, EventArgs e)
    {
        Log.Debug("handling show drivers request");
        var driverControl = new DriversControl();
        await ChildWindowManager.ShowChildWindowAsync<bool>(this, driverControl);
    }

    /// <summary>
    /// The outer Task.Run keeps the periodic loop off the UI thread; the token ends the loop when
    /// the window closes.
    /// </summary>
    private void StartAutoPollingTask()
    {
        Task.Run(async () =>
        {
            await PeriodicAction.Execute(() =>
            {
                // Do not poll state if a long running task is being processed
                try
                {
                    // While a flash update holds the exclusive lock, the 3-second tick does
                    // nothing.
                    if (!ExclusiveFlashUpdate.Instance.IsLocked)
                    {
                        // Any exception from this notification is swallowed, so it never reaches
                        // PeriodicAction.
                        ScreenContainer.NotifyDevicePollReady();
                    }
                }
                catch
                {
                    // discard
                }
            }, TimeSpan.FromSeconds(3), cancellationToken: _abortOperationCts.Token);
        }, _abortOperationCts.Token);
    }

    private void MainWindow_OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        Log.Debug("shutting down application normally");
        // Settings are saved before the token is cancelled.
        Settings.Default.Save();
        _abortOperationCts.Cancel();
        Log.Info("program shutdown complete");
    }
}

/// <summary>
/// Lets XAML supply a boxed Boolean true where an attribute value would otherwise be parsed as
/// text; FalseExtension below does the same for false.
/// </summary>
public class TrueExtension : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return true;
    }
}

public class FalseExtension : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return false;
    }
}

public static class FileHelper
{
    public enum SelectionMode
    {
        Open,
        Save
    }

    /// <summary>
    /// Builds an open or save dialog with the given filter and suggested name, and returns the
    /// chosen full path, or null when the dialog is cancelled or closed.
    /// </summary>
    public static string? SelectFile(string fileFilter, SelectionMode mode, string hint = "", string defaultPath = "")
    {
        Microsoft.Win32.FileDialog dialog;

        if (mode == SelectionMode.Open)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = fileFilter;
            openFileDialog.FileName = hint;
            dialog = openFileDialog;
        }
        else
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = fileFilter;
            saveFileDialog.FileName = hint;
            dialog = saveFileDialog;
        }

        // defaultPath is used only when it names an existing directory; otherwise the dialog picks
        // its own starting folder.
        if (!string.IsNullOrEmpty(defaultPath) && Directory.Exists(defaultPath))
        {
            dialog.InitialDirectory = defaultPath;
        }

        var result = dialog.ShowDialog();
        if (result != true) return null;

        return dialog.FileName;
    }
}
