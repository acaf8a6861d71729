/*
 * Keeps one ConfigurationBlob in memory for an abstract settings screen. It builds a row of WPF
 * controls for each setting from ConfigurableDefinition, and moves the blob to and from the device
 * selected in ConnectionManager. Each control's handler writes its new value straight into Blob
 * through the definition's Update, and calls the subclass's Reload when the definition asks for
 * it. Reads and writes first try a one-slot semaphore without waiting and return Failure if
 * another operation holds it. A write pushes the blob, waits for the device to come back, reads
 * the blob again and reloads. Each WriteBlobAndReload that gets the semaphore also saves Blob to
 * recentConfiguration.json, which UseLastConfig loads and writes again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using PlatinumTools.Models.Configuration;
using PlatinumTools.Utilities;
using PlatinumTools.ViewModels;
using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Configuration;

namespace PlatinumTools.Views;

public abstract class BaseConfigurationScreen : AbstractScreen
{
    /// <summary>
    /// Holds recentConfiguration.json. WriteBlobAndReload writes it on each run that gets the
    /// semaphore, and SetPreviousConfiguration reads it back.
    /// </summary>
    private DataDirectory _recentConfigurationDirectory = new DataDirectory("RecentConfiguration");
    /// <summary>
    /// One slot, taken with Wait(0), so a second operation started while one runs gets Failure at
    /// once instead of queuing. WriteConfigurationAndReload does not take it itself and runs inside
    /// a caller that does. SetPreviousConfiguration takes it only through WriteBlobAndReload, so
    /// its later mask and disable-list calls run without it.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// Set only by the two read methods, and only when the device reports a revision. The write and
    /// read-back in WriteConfigurationAndReload leave it unchanged. It is compared against
    /// RequiredFirmwareRevision on each definition and choice to hide rows and choices.
    /// </summary>
    private Revlev PlatinumFirmwareRevision { get; set; } = new();
    /// <summary>
    /// Starts from every definition's default, so rows can be built before any device read. It is
    /// replaced whole by each successful read, by the read-back after a write, and by each control
    /// handler through Update.
    /// </summary>
    private ConfigurationBlob Blob { get; set; } = GetDefaultBlob();
    /// <summary>
    /// Subclass hook, called on screen entry, after each successful read or read-back, and after a
    /// control changes a setting whose definition has TriggerReloadOnUpdate.
    /// </summary>
    protected abstract Task Reload();
    /// <summary>
    /// Called from each row's MouseEnter with the plain SettingsListLabel, without access or
    /// version suffix, and the text built by GetHelpText.
    /// </summary>
    protected abstract void SetHelp(string label, string description);
    /// <summary>
    /// Shown while a device operation runs and hidden in finally blocks. With overlay false,
    /// WriteBlobAndReload and WriteConfigurationAndReload leave it alone, so
    /// SetPreviousConfiguration keeps a single overlay across its whole sequence.
    /// </summary>
    protected abstract void ToggleBusyOverlay(bool show);

    public override bool ShowDefaultButton => true;
    public override bool ShowApplyButton => true;
    public override bool ShowReadButton => true;
    public override bool CanBeReadonly => false;
    public override ZenvoVo.Dongle.ToolsModes RequiredPermissionLevel => ZenvoVo.Dongle.ToolsModes.None;
    public override AppModes SupportedAppModes => AppModes.Application;
    public override Revlev MinimumFirmware => new();

    /// <summary>
    /// Reload runs first with whatever Blob holds, which is the defaults on first entry. The device
    /// read that follows has its messages suppressed, so a missing device, a busy semaphore or a
    /// failed read returns Failure with no dialog and leaves those values shown.
    /// </summary>
    public override async Task<ScreenResult> OnScreenEnterAsync()
    {
        await Reload();

        return await ReadBlobAndReload(true);
    }

    public override async Task<ScreenResult> WriteDefaultSettings()
    {
        return await WriteDefaultBlobAndReload();
    }

    public override async Task<ScreenResult> WriteSettingsToDevice()
    {
        return await WriteBlobAndReload();
    }

    /// <summary>
    /// Unlike the read on screen entry, this one shows a dialog on every failure except a busy
    /// semaphore.
    /// </summary>
    public override async Task<ScreenResult> ReadFromDevice()
    {
        return await ReadBlobFromDeviceAndReload();
    }

    public override async Task<ScreenResult> UseLastConfig()
    {
        return await SetPreviousConfiguration();
    }

    /// <summary>
    /// Replays the saved JSON: it deserializes the file into Blob and writes it through
    /// WriteBlobAndReload, which validates, writes, reads back and saves the file again. It then
    /// waits for the device to report ready and sets acceptance masks and the bill disable list on
    /// it.
    /// </summary>
    private async Task<ScreenResult> SetPreviousConfiguration()
    {
        ToggleBusyOverlay(true);
        try
        {
            if (_recentConfigurationDirectory.Exists("recentConfiguration.json"))
            {
                var blob = JsonConvert.DeserializeObject<ConfigurationBlob>(await _recentConfigurationDirectory.ReadTextAsync("recentConfiguration.json"));
                Blob = blob;
                // Captured before the write. If this object already reports ready after the first
                // delay, the poll loop below is skipped and this object is used as is.
                PlatinumAcceptor? platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice()
                    as PlatinumAcceptor;
                var result = await WriteBlobAndReload(false);
                // A configuration that was not applied gets no masks or disable list over it.
                if (result != ScreenResult.Success)
                {
                    return result;
                }
                // The device is not ready at once after a write. The code waits one second, then
                // polls IsDeviceReady every second, at most ten times, and fetches the device again
                // from ConnectionManager on each pass, because the selected device object may
                // change (or be gone) while it reconnects.
                await Task.Delay(1000);
                var retries = 10;
                while (platinum is not { IsDeviceReady: true })
                {
                    // The post-decrement means the test sees 10 down to 0. That gives ten
                    // delay-and-fetch passes before the eleventh test gives up, about eleven
                    // seconds after the write in total.
                    if (retries-- == 0)
                    {
                        await ShowMessageAsync("Failed to Connect to Platinum", "Failed to connect to Platinum after writing the recent configuration.");
                        return ScreenResult.Failure;
                    }
                    await Task.Delay(1000);

                    platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice()
                    as PlatinumAcceptor;
                }
                // Blob here is the copy read back from the device inside
                // WriteConfigurationAndReload, not the one from the JSON file, so the disable list
                // sent is the one the device returned.
                var billInfos = Blob?.BillDisableList.ToList();
                // Indices 1, 3, 4 and 5 each get 0xFFFF, and index 2 is not written. The disable
                // list is sent only after all four mask calls complete.
                await platinum.SetBabAcceptanceMask(1, 0xFFFF);
                await platinum.SetBabAcceptanceMask(3, 0xFFFF);
                await platinum.SetBabAcceptanceMask(4, 0xFFFF);
                await platinum.SetBabAcceptanceMask(5, 0xFFFF);
                await platinum.SetBillDisableList(billInfos);
                return result;
            }

            // Reached only when the file is absent. This message goes through PubSubManager, while
            // the other errors here use ShowMessageAsync.
            ShowModalMessageEvent message = new("No Recent Configuration", "There is no recent configuration to load.",
                MessageDialogStyle.Affirmative);
            PubSubManager.Instance.Notify(message);

            return ScreenResult.Failure;
        }
        finally
        {
            ToggleBusyOverlay(false);
        }
    }

    /// <summary>
    /// Checks Blob.MdbCredits in two passes, and returns only the first pass's errors if it finds
    /// any. WriteBlobAndReload refuses to write while the result is non-empty. Messages count
    /// entries from 1, so index i is reported as credit i + 1.
    /// </summary>
    private IEnumerable<ValidationError> Validate()
    {
        var errors = new List<ValidationError>();

        // Contiguous 0s in MDB credits at the end of the array
        var lastNonZeroIndex = Blob.MdbCredits.ToList()
            .FindLastIndex(x => x != 0);

        // Any zero before the last non-zero entry is an error. Example: [5, 0, 10, 0] has its last
        // non-zero at index 2, so index 1 fails as MDB Credit 2. An all-zero or empty array gives
        // -1 and no errors.
        for (var i = 0; i < lastNonZeroIndex; i++)
        {
            if (Blob.MdbCredits[i] == 0)
            {
                errors.Add(new ValidationError(
                    $"MDB Credit {i + 1} is invalid",
                    $"All credit vaLues specifying 0 must be contiguous and at the end of MDB credits array."
                ));
            }
        }

        if (errors.Any())
        {
            return errors;
        }

        // After the first pass, zeros can only sit at the end, so the first zero marks where the
        // ascending check stops.
        var firstZeroIndex = Blob.MdbCredits.ToList()
            .FindIndex(x => x == 0);

        // With no zero, the limit becomes Count - 1 so that index i + 1 stays inside the array. An
        // empty array gives -1, and the loop does not run.
        if (firstZeroIndex == -1)
        {
            firstZeroIndex = Blob.MdbCredits.Count() - 1;
        }

        for (var i = 0; i < firstZeroIndex; i++)
        {
            // Each entry must be strictly less than the next non-zero one, so equal values fail as
            // well as falling ones. Example: [5, 10, 10, 0] has its first zero at 3. At i = 1, 10
            // >= 10 fails as MDB Credit 2. At i = 2 the next value is the zero, and that pair is
            // skipped.
            if (Blob.MdbCredits[i] >= Blob.MdbCredits[i + 1] && Blob.MdbCredits[i + 1] != 0)
            {
                errors.Add(new ValidationError(
                    $"MDB Credit {i + 1} is invalid",
                    $"MDB credits must be ascending and non-zero."
                ));
            }
        }

        return errors;
    }

    /// <summary>
    /// Folds over the definitions, passing the blob each Update returns into the next call, so
    /// every default is applied in turn. An unknown definition type throws. It is static because
    /// the Blob property initializer calls it.
    /// </summary>
    private static ConfigurationBlob GetDefaultBlob()
    {
        ConfigurationBlob blob = new();
        return ConfigurableDefinition.GetConfigurables().Aggregate(blob,
            (current, configurable) => configurable switch
            {
                ConfigurableDefinition.Select select => select.Update(current, select.Default),
                ConfigurableDefinition.Numeric numeric => numeric.Update(current, numeric.Default),
                ConfigurableDefinition.Boolean boolean => boolean.Update(current, boolean.Default),
                ConfigurableDefinition.Text text => text.Update(current, text.Default),
                ConfigurableDefinition.Bitmask bitmask => bitmask.Update(current, bitmask.Default),
                _ => throw new ArgumentOutOfRangeException("Unknown configurable type.")
            });
    }

    /// <summary>
    /// Keeps only definitions with ShowWith All and builds a row for each. It drops the null rows
    /// for settings that need newer firmware and wraps each grid in a ListBoxItem. ToList builds
    /// every control at once, with its handlers already bound to Blob.
    /// </summary>
    protected IEnumerable<ListBoxItem> GetGeneralConfigurableRows()
    {
        return ConfigurableDefinition.GetConfigurables()
            .Where(x => x.Common.ShowWith == ConfigurationGroups.All)
            .Select(CreateConfigurableRow)
            .Where(x => x != null)
            .Select(x => new ListBoxItem { Content = x })
            .ToList();
    }

    /// <summary>
    /// billInfo is passed to GetConfigurables unchanged. The interface in Blob picks one group, and
    /// rows with that group or with ShowWith None are kept. An unrecognised interface maps to None,
    /// so only the None rows remain.
    /// </summary>
    protected IEnumerable<ListBoxItem> GetInterfaceConfigurableRows(IList<BillInfo>? billInfo)
    {
        var group = Blob.Common.Interface switch
        {
            PlatinumInterfaces.Pulse => ConfigurationGroups.Pulse,
            PlatinumInterfaces.MDB => ConfigurationGroups.Mdb,
            PlatinumInterfaces.POG => ConfigurationGroups.Pog,
            PlatinumInterfaces.CCtalk => ConfigurationGroups.CcTalk,
            PlatinumInterfaces.RS232 => ConfigurationGroups.Rs232,
            _ => ConfigurationGroups.None
        };

        var configurableDefinitions = ConfigurableDefinition.GetConfigurables(billInfo)
            .Where(x => x.Common.ShowWith == group || x.Common.ShowWith == ConfigurationGroups.None)
            .ToList();

        // In pulse mode, settings tagged "Multipulse Only" are hidden unless the mode is
        // MultiHost or MultiAlways.
        if (Blob.Common.Interface == PlatinumInterfaces.Pulse
            && Blob.Pulse.PlatinumPulseMode is not (PlatinumPulseModes.MultiHost or PlatinumPulseModes.MultiAlways))
        {
            // Example: mode MultiHost keeps Multipulse Only rows and loses Standard Pulse Only
            // rows. Host is the reverse. Any other pulse mode loses both tagged sets. Definitions
            // with null Tags are never filtered out.
            configurableDefinitions = configurableDefinitions
                .Where(x => x.Common.Tags == null || !x.Common.Tags.Contains("Multipulse Only"))
                .ToList();
        }

        // Settings tagged "Standard Pulse Only" are hidden unless the mode is Host or
        // Always. Interfaces other than pulse keep both tagged sets.
        if (Blob.Common.Interface == PlatinumInterfaces.Pulse
            && Blob.Pulse.PlatinumPulseMode is not (PlatinumPulseModes.Host or PlatinumPulseModes.Always))
        {
            configurableDefinitions = configurableDefinitions
                .Where(x => x.Common.Tags == null || !x.Common.Tags.Contains("Standard Pulse Only"))
                .ToList();
        }

        return configurableDefinitions.Select(CreateConfigurableRow)
            .Where(x => x != null)
            .Select(x => new ListBoxItem { Content = x })
            .ToList();
    }

    /// <summary>
    /// Called only on screen entry, with suppressErrorMessages true. The busy check returns before
    /// the try, so the finally block releases the semaphore only when it was taken.
    /// </summary>
    private async Task<ScreenResult> ReadBlobAndReload(bool suppressErrorMessages = false)
    {
        if (!_semaphore.Wait(0))
        {
            return ScreenResult.Failure;
        }

        try
        {
            ToggleBusyOverlay(true);

            var platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice();
            if (platinum is null)
            {
                if (!suppressErrorMessages)
                {
                    await ShowMessageAsync("No Device Selected", "Please connect a device and try again.");
                }

                return ScreenResult.Failure;
            }

            var blob = await platinum.ReadConfigurationAsync();
            if (blob is null)
            {
                if (!suppressErrorMessages)
                {
                    await ShowMessageAsync("Failed to Read Configuration", "Failed to read configuration.");
                }

                return ScreenResult.Failure;
            }

            // A device that reports no revision keeps the previous one, which starts as a new
            // Revlev.
            if (platinum.FirmwareRevision is not null)
            {
                PlatinumFirmwareRevision = platinum.FirmwareRevision;
            }

            // Blob and the revision are both set before Reload, so rows rebuilt there use the new
            // values and the new firmware gating.
            Blob = blob;
            await Reload();
            return ScreenResult.Success;
        }
        finally
        {
            _semaphore.Release();
            ToggleBusyOverlay(false);
        }
    }

    /// <summary>
    /// Asks the device for its default configuration and runs it through
    /// WriteConfigurationAndReload. Unlike WriteBlobAndReload, it skips Validate and does not save
    /// the recent file. A null default gives Error there, and so Failure here, with no dialog.
    /// </summary>
    private async Task<ScreenResult> WriteDefaultBlobAndReload()
    {
        if (!_semaphore.Wait(0))
        {
            return ScreenResult.Failure;
        }

        try
        {
            ToggleBusyOverlay(true);

            var platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice() as PlatinumAcceptor;
            if (platinum is null)
            {
                await ShowMessageAsync("No Device Selected", "Please connect a device and try again.");
                return ScreenResult.Failure;
            }

            var blob = await platinum.ReadDefaultConfigurationAsync();

            // WriteConfigurationAndReload returns only Error or Success, so the throwing arm is
            // not reached from this call.
            return await WriteConfigurationAndReload(blob) switch
            {
                ReturnCode.Error => ScreenResult.Failure,
                ReturnCode.Success => ScreenResult.Success,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        finally
        {
            _semaphore.Release();
            ToggleBusyOverlay(false);
        }
    }

    /// <summary>
    /// overlay false is passed by SetPreviousConfiguration, which shows the overlay itself.
    /// Validation runs before the overlay, so an invalid blob shows one dialog listing every error,
    /// each as title then message, separated by blank lines.
    /// </summary>
    private async Task<ScreenResult> WriteBlobAndReload(bool overlay = true)
    {
        if (!_semaphore.Wait(0))
        {
            return ScreenResult.Failure;
        }

        try
        {
            var validationErrors = Validate().ToList();

            if (validationErrors.Any())
            {
                await ShowMessageAsync("Invalid Configuration",
                    string.Join("\n\n", validationErrors.Select(x => x.Title + "\n" + x.Message)));
                return ScreenResult.Failure;
            }

            if (overlay)
                ToggleBusyOverlay(true);

            return await WriteConfigurationAndReload(Blob, overlay) switch
            {
                ReturnCode.Error => ScreenResult.Failure,
                ReturnCode.Success => ScreenResult.Success,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        finally
        {
            // This runs in finally, so the file is written on every outcome once the semaphore was
            // taken. On success it holds the read-back blob; on a validation or write failure, the
            // blob as edited. The write is awaited before the semaphore is released, so no other
            // operation starts during it.
            await _recentConfigurationDirectory.WriteTextAsync(
                "recentConfiguration.json",
                () => JsonConvert.SerializeObject(Blob)
            );
            _semaphore.Release();
            if (overlay)
                ToggleBusyOverlay(false);
        }
    }

    /// <summary>
    /// Same steps as the read on screen entry, but every failure shows a dialog. The Read button
    /// and the Multi switch in CreateSelectElement reach it through ReadFromDevice.
    /// </summary>
    private async Task<ScreenResult> ReadBlobFromDeviceAndReload()
    {
        if (!_semaphore.Wait(0))
        {
            return ScreenResult.Failure;
        }

        try
        {
            ToggleBusyOverlay(true);

            var platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice();
            if (platinum is null)
            {
                await ShowMessageAsync("No Device Selected", "Please connect a device and try again.");
                return ScreenResult.Failure;
            }

            var blob = await platinum.ReadConfigurationAsync();
            if (blob is null)
            {
                await ShowMessageAsync("Failed to Read Configuration", "Failed to read configuration.");
                return ScreenResult.Failure;
            }

            // As on entering the screen, rows and choices follow the revision of the device read.
            if (platinum.FirmwareRevision is not null)
            {
                PlatinumFirmwareRevision = platinum.FirmwareRevision;
            }

            Blob = blob;
            await Reload();
            return ScreenResult.Success;
        }
        finally
        {
            _semaphore.Release();
            ToggleBusyOverlay(false);
        }
    }

    /// <summary>
    /// Takes no semaphore of its own; both callers hold it first. A null blob returns Error before
    /// any dialog or overlay. After a successful write it finds the device again, reads the
    /// configuration back into Blob and calls Reload, so Blob ends up as the device reports it.
    /// </summary>
    private async Task<ReturnCode> WriteConfigurationAndReload(ConfigurationBlob? blob, bool overlay = true)
    {
        if (blob is null)
        {
            return ReturnCode.Error;
        }

        try
        {
            if (overlay)
                ToggleBusyOverlay(true);

            var platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice();
            if (platinum is null)
            {
                await ShowMessageAsync("No Device Selected", "Please connect a device and try again.");
                return ReturnCode.Error;
            }

            if (await platinum.WriteConfigurationAsync(blob) != ReturnCode.Success)
            {
                await ShowMessageAsync("Failed to Write Configuration", "Failed to write default configuration.");
                return ReturnCode.Error;
            }

            // A fixed 2.5-second wait comes before the first look-up of the device after the
            // write.
            await Task.Delay(2500);

            // Five look-ups, and after each null one the wait grows: 500, 1000, 1500, 2000 and
            // 2500 ms as retries goes from 5 down to 1. The loop does not stop when a device is
            // found, so the device checked below comes from the fifth look-up.
            for (var retries = 5; retries > 0; retries--)
            {
                platinum = ConnectionManager.Instance.SelectedDevice?.GetDevice();
                if (platinum is null)
                {
                    await Task.Delay(500 * (6 - retries));
                }
            }

            if (platinum is null)
            {
                await ShowMessageAsync("Failed to Connect to Platinum", "Failed to connect to Platinum after writing default configuration.");
                return ReturnCode.Error;
            }

            blob = await platinum.ReadConfigurationAsync();
            if (blob is null)
            {
                await ShowMessageAsync("Failed to Read Configuration", "Failed to read configuration after writing default.");
                return ReturnCode.Error;
            }

            Blob = blob;
            await Reload();

            return ReturnCode.Success;
        }
        finally
        {
            if (overlay)
                ToggleBusyOverlay(false);
        }
    }

    /// <summary>
    /// Builds one grid row: the label sits in a star-width column and the control in a 275-pixel
    /// column, with a MouseEnter handler that sends help text. Returns null when the setting's
    /// required firmware is above PlatinumFirmwareRevision.
    /// </summary>
    private Grid? CreateConfigurableRow(ConfigurableDefinition configurableDefinition)
    {
        var grid = new Grid { Margin = new(0, 5, 5, 5), Background = Brushes.White };
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(275, GridUnitType.Pixel) });
        grid.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });

        // Settings that need Service, Factory or Developer mode get a suffix naming it, and any
        // other mode shows the plain label. Current access is not checked in this method, so the
        // suffix only changes the text.
        var nameToDisplay = configurableDefinition.Common.RequiredDongleAccess switch
        {
            ZenvoVo.Dongle.ToolsModes.DeviceService => configurableDefinition.Common.SettingsListLabel +
                                                     " (Service Mode Required)",
            ZenvoVo.Dongle.ToolsModes.DeviceFactory => configurableDefinition.Common.SettingsListLabel +
                                                     " (Factory Mode Required)",
            ZenvoVo.Dongle.ToolsModes.Developer => configurableDefinition.Common.SettingsListLabel +
                                                 " (Developer Mode Required)",
            _ => configurableDefinition.Common.SettingsListLabel
        };

        // Only a dongle with the Developer flag sees the required firmware version appended, as "
        // (vX+)", where X is the revision's string form.
        if (ZenvoVo.Dongle.Authorizer.GetCachedOrDefault().HasFlag(ZenvoVo.Dongle.ToolsModes.Developer))
        {
            nameToDisplay = configurableDefinition.Common.RequiredFirmwareRevision is null
                ? nameToDisplay
                : nameToDisplay + $" (v{configurableDefinition.Common.RequiredFirmwareRevision}+)";
        }

        Label label = new()
        {
            Content = nameToDisplay,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 16,
        };

        Grid.SetColumn(label, 0);

        // The control type follows the definition subtype, using the same five cases as
        // GetDefaultBlob; any other subtype throws.
        UIElement element = configurableDefinition switch
        {
            ConfigurableDefinition.Select select => CreateSelectElement(select),
            ConfigurableDefinition.Numeric numeric => CreateNumericElement(numeric),
            ConfigurableDefinition.Boolean boolean => CreateBooleanElement(boolean),
            ConfigurableDefinition.Text text => CreateTextElement(text),
            ConfigurableDefinition.Bitmask bitmask => CreateBitmaskElement(bitmask),
            _ => throw new ArgumentOutOfRangeException("Unknown configurable type.")
        };
        Grid.SetColumn(element, 1);

        grid.MouseEnter += (_, _) => SetHelp(
            configurableDefinition.Common.SettingsListLabel,
            GetHelpText(configurableDefinition)
        );

        grid.Children.Add(label);
        grid.Children.Add(element);

        // The row is fully built first and then dropped when the setting needs newer firmware than
        // the connected device reports. Both row lists filter out these nulls.
        if (configurableDefinition.Common.RequiredFirmwareRevision is not null
            && configurableDefinition.Common.RequiredFirmwareRevision > PlatinumFirmwareRevision)
        {
            return null;
        }

        return grid;
    }

    /// <summary>
    /// Adds to the base help text: one block per choice for Select, the range for Numeric, and both
    /// states' labels and help for Boolean. Text and Bitmask get the base text only.
    /// </summary>
    private string GetHelpText(ConfigurableDefinition configurableDefinition)
    {
        var helpText = configurableDefinition.Common.HelpText;

        // Choice blocks are filtered by dongle access and, unless the dongle has Developer, by
        // firmware. Unlike the combo box, this filter does not check Show, so hidden choices are
        // still listed. Developers also see each choice's required version.
        return configurableDefinition switch
        {
            ConfigurableDefinition.Select select =>
                helpText
                + "\n\n"
                + string.Join("\n\n",
                    select.Choices
                        .Where(x => ZenvoVo.Dongle.Authorizer.GetCachedOrDefault().HasFlag(x.RequiredDongleAccess))
                        .Where(x => ZenvoVo.Dongle.Authorizer.GetCachedOrDefault().HasFlag(ZenvoVo.Dongle.ToolsModes.Developer)
                            || x.RequiredFirmwareRevision is null
                            || x.RequiredFirmwareRevision <= PlatinumFirmwareRevision)
                        .Select(x => "[" + x.Label + "]\n" + x.HelpText
                            + (ZenvoVo.Dongle.Authorizer.GetCachedOrDefault().HasFlag(ZenvoVo.Dongle.ToolsModes.Developer)
                                && x.RequiredFirmwareRevision is not null
                                ? "\n(v" + x.RequiredFirmwareRevision + "+)" : ""))),
            ConfigurableDefinition.Numeric numeric =>
                helpText + $"\n\nMinimum: {numeric.Minimum}\nMaximum: {numeric.Maximum}",
            ConfigurableDefinition.Boolean boolean =>
                helpText + "\n\n" +
                $"[{boolean.TrueLabel}]\n{boolean.TrueHelpText}" +
                "\n\n" +
                $"[{boolean.FalseLabel}]\n{boolean.FalseHelpText}",
            _ => helpText
        };
    }

    /// <summary>
    /// Lists the labels of choices that are shown, allowed by the dongle's access and, unless
    /// Developer, supported by the firmware. SelectedValue is the label that Initialize returns for
    /// the current Blob.
    /// </summary>
    private UIElement CreateSelectElement(ConfigurableDefinition.Select select)
    {
        ComboBox comboBox = new()
        {
            ItemsSource = select.Choices
                .Where(x => x.Show)
                .Where(x => ZenvoVo.Dongle.Authorizer.GetCachedOrDefault().HasFlag(x.RequiredDongleAccess))
                .Where(x => ZenvoVo.Dongle.Authorizer.GetCachedOrDefault().HasFlag(ZenvoVo.Dongle.ToolsModes.Developer)
                    || x.RequiredFirmwareRevision is null
                    || x.RequiredFirmwareRevision <= PlatinumFirmwareRevision)
                .Select(x => x.Label),
            SelectedValue = select.Initialize(Blob)
        };

        comboBox.SelectionChanged += async (_, _) =>
        {
            var value = (string)comboBox.SelectedValue;

            // Runs for every select, not only the pulse mode one. When the current pulse mode's
            // name lacks Multi and the chosen label contains it, the blob is read from the device
            // first, replacing unsaved edits, and the new value is then applied on top. A busy or
            // failed read leaves Blob as it was, and the update still goes ahead.
            if (!Blob.Pulse.PlatinumPulseMode.ToString().Contains("Multi") &&
                value.Contains("Multi"))
            {
                await ReadFromDevice();
            }

            // Update returns the blob to keep, so Blob is reassigned here.
            Blob = select.Update(Blob, value);

            if (select.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        return comboBox;
    }

    private UIElement CreateNumericElement(ConfigurableDefinition.Numeric numeric)
    {
        NumericUpDown numericUpDown = new()
        {
            Minimum = numeric.Minimum,
            Maximum = numeric.Maximum,
            Value = numeric.Initialize(Blob),
        };

        numericUpDown.ValueChanged += async (_, _) =>
        {
            // A cleared box has no value. Writing the stored value back raises ValueChanged again,
            // this time with a number, so Blob is updated with that same value and the box never
            // stays empty.
            if (numericUpDown.Value == null)
            {
                numericUpDown.Value = numeric.Initialize(Blob);
                return;
            }

            // Value is a double, and the cast truncates toward zero, so 12.7 is stored as 12.
            var value = (int)numericUpDown.Value.Value;

            Blob = numeric.Update(Blob, value);

            if (numeric.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        return numericUpDown;
    }

    /// <summary>
    /// Content shows the label of the current state and is swapped in each handler. Checked and
    /// Unchecked each write their own fixed value into Blob.
    /// </summary>
    private UIElement CreateBooleanElement(ConfigurableDefinition.Boolean boolean)
    {
        var value = boolean.Initialize(Blob);

        CheckBox checkBox = new()
        {
            IsChecked = value,
            Content = value ? boolean.TrueLabel : boolean.FalseLabel
        };

        checkBox.Checked += async (_, _) =>
        {
            checkBox.Content = boolean.TrueLabel;

            Blob = boolean.Update(Blob, true);

            if (boolean.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        checkBox.Unchecked += async (_, _) =>
        {
            checkBox.Content = boolean.FalseLabel;

            Blob = boolean.Update(Blob, false);

            if (boolean.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        return checkBox;
    }

    private UIElement CreateTextElement(ConfigurableDefinition.Text text)
    {
        var current = text.Initialize(Blob);

        TextBox textBox = new()
        {
            Text = current
        };

        // Fires on every edit, so each keystroke writes the partial text into Blob and, when the
        // definition is flagged, calls Reload.
        textBox.TextChanged += async (_, _) =>
        {
            var value = textBox.Text;

            Blob = text.Update(Blob, value);

            if (text.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        return textBox;
    }

    /// <summary>
    /// Lays out one checkbox and label per bit, two per line. All handlers share the enables list:
    /// each flips its own entry and passes the whole list to Update, so Blob gets the full set of
    /// bits each time. labels is indexed with the same i, so BitLabels must yield at least as many
    /// entries as Initialize.
    /// </summary>
    private UIElement CreateBitmaskElement(ConfigurableDefinition.Bitmask bitmask)
    {
        UniformGrid uniformGrid = new()
        {
            Columns = 2
        };

        var enables = bitmask.Initialize(Blob).ToList();

        var labels = bitmask.BitLabels(Blob).ToList();

        for (var i = 0; i < enables.Count; i++)
        {
            Grid grid = new();
            grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });

            CheckBox checkBox = new() { IsChecked = enables[i] };

            Label label = new()
            {
                Content = labels[i]
            };

            // Copy of i for the closures. A for loop shares one i across passes, so without this
            // copy every handler would see the final count and index past the end of enables.
            var bitIndex = i;
            checkBox.Checked += async (_, _) =>
            {
                enables[bitIndex] = true;
                Blob = bitmask.Update(Blob, enables);

                if (bitmask.Common.TriggerReloadOnUpdate)
                {
                    await Reload();
                }
            };

            checkBox.Unchecked += async (_, _) =>
            {
                enables[bitIndex] = false;
                Blob = bitmask.Update(Blob, enables);

                if (bitmask.Common.TriggerReloadOnUpdate)
                {
                    await Reload();
                }
            };

            Grid.SetColumn(checkBox, 0);
            Grid.SetColumn(label, 1);
            grid.Children.Add(checkBox);
            grid.Children.Add(label);

            uniformGrid.Children.Add(grid);
        }

        return uniformGrid;
    }
}
