/*
 * Provides the WPF pieces of a device tool: a breadcrumb tab strip that tracks visited pages, a
 * modal window that returns the label of the clicked button, a status bar, and a tab host that
 * moves between device screens, plus enums for calibration, configuration, service tests, app
 * modes and screen results. The tab host subscribes to device notifications when constructed and
 * unsubscribes in Dispose. On Loaded it fetches the access level and then enters the initially
 * selected screen. Each tab change cancels any pending transition and starts a new one that checks
 * firmware, exits the old screen and enters the new one. Apply, Read, Default and Use Last Config
 * buttons are forwarded to whichever screen is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using MahApps.Metro.Controls.Dialogs;
using PlatinumTools.Core.Events;
using PlatinumTools.ViewModels;
using PlatinumTools.Views;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Controls
{
public partial class NavigationCrumb : UserControl
{
    /// <summary>
    /// Assigned to CompletedFillColor in the constructor, so crumbs have a fill until a caller sets
    /// another brush.
    /// </summary>
    private static readonly Brush DefaultFill = new SolidColorBrush(Color.FromArgb(255, 1, 48, 136));

    /// <summary>
    /// Registered without metadata, so its default is null until the constructor assigns
    /// DefaultFill.
    /// </summary>
    public static readonly DependencyProperty CompletedFillColorProperty =
        DependencyProperty.Register(nameof(CompletedFillColor), typeof(Brush), typeof(NavigationCrumb));

    /// <summary>
    /// Maps header title to tab; adding a repeated title replaces the map entry while both tabs
    /// stay in the container, so later lookups reach only the newest one.
    /// </summary>
    private readonly Dictionary<string, CrumbTabItem> _tabs;

    public NavigationCrumb()
    {
        InitializeComponent();
        _tabs = new Dictionary<string, CrumbTabItem>();
        CompletedFillColor = DefaultFill;
    }

    /// <summary>
    /// Raised only from the CLR setter; values set through bindings, styles or SetValue bypass it.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    public Brush CompletedFillColor
    {
        get => (Brush)GetValue(CompletedFillColorProperty);
        set
        {
            SetValue(CompletedFillColorProperty, value);
            NotifyPropertyChanged(nameof(CompletedFillColor));
        }
    }

    /// <summary>
    /// The style depends on how many tabs already exist: the first tab is always LeftTabItem even
    /// when isLast is true, and later ones are RightTabItem or BreadCrumbTabItem. FindResource
    /// throws if the key is not found. For example, adding A, B, C with C last gives Left,
    /// BreadCrumb, Right.
    /// </summary>
    public void AddPage(string title, bool isLast = false)
    {
        var tab = new CrumbTabItem { Header = title };
        string styleKey;
        if (_tabs.Count == 0)
        {
            styleKey = "LeftTabItem";
        }
        else if (isLast)
        {
            styleKey = "RightTabItem";
        }
        else
        {
            styleKey = "BreadCrumbTabItem";
        }
        tab.Style = (Style)FindResource(styleKey);
        CrumbTabContainer.Items.Add(tab);
        _tabs[title] = tab;
    }

    /// <summary>
    /// Needs at least two pages, enumerated once into a list. For A, B: A is added as Left, B as
    /// Right, and A becomes active. If tabs already exist, the first new page gets
    /// BreadCrumbTabItem instead of LeftTabItem.
    /// </summary>
    public void AddPages(IEnumerable<string> pages)
    {
        var pageList = pages.ToList();
        ZenvoVo.Core.Ensure.IsValid("pages", pageList.Count >= 2, null);
        foreach (var page in pageList.SkipLast(1))
        {
            AddPage(page);
        }
        AddPage(pageList.Last(), true);
        SetActive(pageList.First());
    }

    /// <summary>
    /// Emptying both the container and the map makes the next AddPage use LeftTabItem again.
    /// </summary>
    public void Clear()
    {
        CrumbTabContainer.Items.Clear();
        _tabs.Clear();
    }

    /// <summary>
    /// Titles that were never added are ignored without error.
    /// </summary>
    public void MarkComplete(string title)
    {
        if (_tabs.TryGetValue(title, out var tab))
        {
            tab.Visited = true;
        }
    }

    internal void UnMarkComplete(string title)
    {
        if (_tabs.TryGetValue(title, out var tab))
        {
            tab.Visited = false;
        }
    }

    /// <summary>
    /// Selection goes through the container, so styles keyed on the selected TabItem show the
    /// active page.
    /// </summary>
    internal void SetActive(string title)
    {
        if (_tabs.TryGetValue(title, out var tab))
        {
            CrumbTabContainer.SelectedItem = tab;
        }
    }

    private void NotifyPropertyChanged(string info)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
/// <summary>
/// TabItem with a Visited flag that MarkComplete and UnMarkComplete toggle for styles to use.
/// </summary>
public class CrumbTabItem : TabItem
{
    public static readonly DependencyProperty VisitedProperty =
        DependencyProperty.Register(nameof(Visited), typeof(bool), typeof(CrumbTabItem));

    public event PropertyChangedEventHandler PropertyChanged;

    public bool Visited
    {
        get => (bool)GetValue(VisitedProperty);
        set
        {
            SetValue(VisitedProperty, value);
            NotifyPropertyChanged(nameof(Visited));
        }
    }

    private void NotifyPropertyChanged(string info)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
public partial class OverlayPrompt : Window
{
    public OverlayPrompt(string[] buttonLabels, string prompt)
    {
        InitializeComponent();
        DataContext = this;
        Prompt = prompt;
        CreateButtons(buttonLabels);
    }

    /// <summary>
    /// Null until a button is clicked; it stays null if the window is closed another way.
    /// </summary>
    public string SelectedButton { get; private set; }
    public string Prompt { get; set; }

    /// <summary>
    /// One fixed-size button per label, added in array order.
    /// </summary>
    private void CreateButtons(string[] buttonLabels)
    {
        foreach (var label in buttonLabels)
        {
            var button = new Button
            {
                Content = label,
                Width = 120,
                Height = 120,
                FontSize = 16,
                Background = Brushes.DarkBlue,
                Foreground = Brushes.White,
                Margin = new Thickness(5),
                Padding = new Thickness(10)
            };
            button.Click += Button_Click;
            ButtonPanel.Children.Add(button);
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            SelectedButton = button.Content.ToString();
            // Setting DialogResult requires the window to have been opened with ShowDialog, which
            // then returns true.
            DialogResult = true;
            Close();
        }
    }
}
public enum FileActionTypeHint
{
    Firmware,
    Config,
    Table,
}
public partial class StatusBarControl : UserControl
{
    public StatusBarControl()
    {
        InitializeComponent();
        // The status bar creates and owns its own view model rather than taking one from its
        // parent.
        DataContext = new StatusBarControlViewModel();
    }
}
public partial class TabContainerControl : UserControl, ISubscriber<DeviceNotificationEvent>, IDisposable
{
    private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Replaced on each tab change that leads to a transition; the previous source is cancelled so
    /// an older transition stops at its next token check.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    private readonly TabContainerControlViewModel _viewModel;

    public TabContainerControl()
    {
        InitializeComponent();
        _viewModel = new TabContainerControlViewModel();
        DataContext = _viewModel;
        // Loaded can fire again when the control is re-added to the visual tree, which repeats the
        // access-level fetch and screen entry.
        Loaded += async (_, _) =>
        {
            // The access level is set before the first screen is entered, so that screen sees the
            // current mode.
            _viewModel.AccessMode = await Authorizer.GetAccessLevel(true);
            if (_viewModel.SelectedScreen != null)
            {
                await EnterWithRetryAsync(_viewModel.SelectedScreen);
            }
        };
        PubSubManager.Instance.Subscribe<DeviceNotificationEvent>(this);
    }

    /// <summary>
    /// Returns the first screen of type T, or null if none exists.
    /// </summary>
    public T GetScreenByType<T>() where T : AbstractScreen
    {
        return _viewModel.Screens.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Returns the selected screen's MinimumFirmware only when that screen is unsupported by target
    /// while some, but not all, screens are supported; otherwise 1.0.0. For example, with 5
    /// screens, 3 supported and the selected one not among them, its minimum is returned. With 0 or
    /// 5 supported, the result is 1.0.0.
    /// </summary>
    public Revlev GetRequiredFirmware(Revlev target)
    {
        var usable = _viewModel.Screens.Where(x => x.IsScreenSupportedByTarget(target)).ToList();
        var required = Revlev.From("1.0.0");
        if (_viewModel.SelectedScreen != null
            && !usable.Contains(_viewModel.SelectedScreen)
            && usable.Count != _viewModel.Screens.Count
            && usable.Count > 0)
        {
            required = _viewModel.SelectedScreen.MinimumFirmware;
        }
        return required;
    }

    public void Receive(DeviceNotificationEvent eventData)
    {
        // App mode is recomputed for every event type, not only for attach.
        _viewModel.DetermineAppMode();
        if (eventData.EventType is DeviceEventType.Attached)
        {
            // The read is not awaited, so this returns before the screen has read from the device.
            // It runs on the UI thread, as from the Read button, because screens fill their
            // controls while reading.
            Dispatcher.InvokeAsync(ReadScreen);
        }
    }

    public void NotifyDevicePollReady()
    {
        _viewModel.SelectedScreen?.NotifyDevicePollReady();
    }

    /// <summary>
    /// The token is checked after every await, so a newer selection change abandons this
    /// transition.
    /// </summary>
    private async Task TransitionScreensAsync(AbstractScreen oldScreen, AbstractScreen newScreen, CancellationToken token)
    {
        if (token.IsCancellationRequested)
        {
            return;
        }

        var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        // Without a device the new screen is entered without exiting the old one and without
        // checks, and SelectedScreen is not assigned here.
        if (device == null)
        {
            await EnterWithRetryAsync(newScreen);
            return;
        }

        var firmware = await device.GetFirmwareRevisionAsync();
        if (token.IsCancellationRequested)
        {
            return;
        }

        var required = GetRequiredFirmware(firmware);
        // The dialog path runs only when the required revision compares above 1.0, meaning
        // GetRequiredFirmware found the selected screen unsupported.
        if (required > Revlev.From("1.0"))
        {
            var result = await DialogManager.ShowMessageAsync(
                Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow,
                PlatinumTools.Properties.Resources.NOT_SUPPORTED,
                string.Format(PlatinumTools.Properties.Resources.FEATURE_REQUIRES_FIRMWARE, required),
                MessageDialogStyle.Affirmative,
                null);
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (result == MessageDialogResult.Affirmative)
            {
                // Confirming the dialog puts the view model's selection back on the old screen.
                _viewModel.SelectedScreen = oldScreen;
            }
            return;
        }

        // The old screen is exited before the new one is entered. Exceptions are logged and not
        // rethrown, so the selection may stay as it was.
        try
        {
            if (oldScreen != null)
            {
                await ExitWithRetryAsync(oldScreen);
                if (token.IsCancellationRequested)
                {
                    return;
                }
            }
            await EnterWithRetryAsync(newScreen);
            if (token.IsCancellationRequested)
            {
                return;
            }
            // Reached even when all entry attempts returned Failure, because the retry helpers do
            // not throw on failure.
            _viewModel.SelectedScreen = newScreen;
        }
        catch (Exception ex)
        {
            Log.Error("!!!Failed to refresh screen: {Title} :: {Message}", _viewModel.SelectedScreen?.Title, ex.Message);
        }
    }

    /// <summary>
    /// Up to three attempts; Success or NoAction stops at once, and three Failures end the loop
    /// silently. If retries is zero or less, no attempt is made.
    /// </summary>
    private async Task EnterWithRetryAsync(AbstractScreen screen, int retries = 3)
    {
        while (retries > 0)
        {
            if (await screen.OnScreenEnterAsync() != ScreenResult.Failure)
            {
                break;
            }
            retries--;
        }
    }

    private async Task ExitWithRetryAsync(AbstractScreen screen, int retries = 3)
    {
        while (retries > 0)
        {
            if (await screen.OnScreenExitAsync() != ScreenResult.Failure)
            {
                break;
            }
            retries--;
        }
    }

    private async void Apply_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }
        // Disabling the button during the await blocks repeat clicks while the device operation
        // runs.
        button.IsEnabled = false;
        await WriteScreen();
        button.IsEnabled = true;
    }

    private async void Read_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }
        button.IsEnabled = false;
        await ReadScreen();
        button.IsEnabled = true;
    }

    private async void Default_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }
        button.IsEnabled = false;
        await ApplyScreenDefaults();
        button.IsEnabled = true;
    }

    private async void UseLastConfig_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }
        button.IsEnabled = false;
        await UseLastConfig();
        button.IsEnabled = true;
    }

    private async void TabItemHost_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Cancels on every selection change, including events ignored below, such as those
        // bubbling from nested selectors or an initial selection with nothing removed.
        _cancellationTokenSource.Cancel();
        if (e.Source is not TabControl || e.AddedItems.Count <= 0 || e.RemovedItems.Count <= 0)
        {
            return;
        }
        if (e.AddedItems[0] is not AbstractScreen newScreen)
        {
            return;
        }
        if (e.RemovedItems[0] is not AbstractScreen oldScreen)
        {
            return;
        }
        // A fresh source is created for this transition after the previous one was cancelled.
        _cancellationTokenSource = new CancellationTokenSource();
        // Marked handled before the await, while the event is still being routed.
        e.Handled = true;
        await TransitionScreensAsync(oldScreen, newScreen, _cancellationTokenSource.Token);
    }

    private async Task WriteScreen()
    {
        // The screen is captured once, so a selection change during the await does not redirect
        // the write.
        var screen = _viewModel.SelectedScreen;
        if (screen != null)
        {
            await screen.WriteSettingsToDevice();
        }
    }

    private async Task ApplyScreenDefaults()
    {
        var screen = _viewModel.SelectedScreen;
        if (screen != null)
        {
            await screen.WriteDefaultSettings();
        }
    }

    private async Task ReadScreen()
    {
        var screen = _viewModel.SelectedScreen;
        if (screen != null)
        {
            await screen.ReadFromDevice();
        }
    }

    private async Task UseLastConfig()
    {
        var screen = _viewModel.SelectedScreen;
        if (screen != null)
        {
            await screen.UseLastConfig();
        }
    }

    public void Dispose()
    {
        // Undoes the subscription made in the constructor; otherwise PubSubManager keeps
        // delivering events to this control.
        PubSubManager.Instance.Unsubscribe<DeviceNotificationEvent>(this);
    }
}
}

namespace PlatinumTools.Models
{
    /// <summary>
    /// EnumMember values give each step's serialized name.
    /// </summary>
    public enum CalibrationSteps
    {
        /// <summary>
        /// The device is ready to calibrate. Confirm prompt before advancing.
        /// </summary>
        [EnumMember(Value = "Start")]
        Start,
        /// <summary>
        /// Run calibration with only the stack motor
        /// </summary>
        [EnumMember(Value = "Motors with Cashbox")]
        MotorsWithCashbox,
        /// <summary>
        /// Run calibration with no stack motor
        /// </summary>
        [EnumMember(Value = "Motors without Cashbox")]
        MotorsWithoutCashbox,
        /// <summary>
        /// Temporarily show sensor values only
        /// </summary>
        [EnumMember(Value = "Validation")]
        Validation,
        /// <summary>
        /// Done, ready to verify 
        /// </summary>
        [EnumMember(Value = "Summary")]
        Summary
    }

    public enum PulseSpeeds
    {
        Slow,
        Fast
    }
}

namespace PlatinumTools.Models.Configuration
{
    public enum ConfigurationGroups
    {
        None,
        All,
        Pulse,
        Pog,
        CcTalk,
        Rs232,
        Mdb
    }

    /// <summary>
    /// Init-only members fix a setting's metadata once the object is created; HelpNode has only a
    /// getter.
    /// </summary>
    public interface IConfigurable<T>
    {
        bool ShowInUi { get; init; }
        ZenvoVo.Dongle.ToolsModes RequiredUserMode { get; init; }
        ZenvoVo.Dongle.ToolsModes ActualUserMode { get; init; }
        ConfigurationGroups ShowWith { get; init; }
        Revlev MinimumFirmware { get; init; }
        IEnumerable<ValueContainer<T>> Choices { get; init; }
        T DefaultValue { get; init; }
        string SettingListLabel { get; init; }
        string HelpText { get; init; }
        HelpNode HelpNode { get; }
    }
}

namespace PlatinumTools.Models.ServiceCenter
{
    public enum MotorDirection
    {
        FORWARD,
        REVERSE
    }

    public enum MotorType
    {
        STACKER,
        TRANSPORT
    }

    public enum TestType
    {
        MOTOR,
        SENSOR,
        LED,
        NEITHER
    }
}

namespace PlatinumTools.Views
{
    /// <summary>
    /// Each member is a separate bit, so modes can be combined; there is no zero member.
    /// </summary>
    [System.Flags]
    public enum AppModes
    {
        Disconnected = 0b0000_0001,
        Application = 0b0000_0010,
        Bootloader = 0b0000_0100
    }

    /// <summary>
    /// The retry helpers treat only Failure as retryable; NoAction counts as done.
    /// </summary>
    public enum ScreenResult
    {
        Success,
        Failure,
        NoAction
    }
}
