/*
 * AbstractScreen is the base for tool screens: subclasses declare a title, which buttons show, the
 * required permission, the app modes and a minimum firmware, and they override the async device
 * actions, which by default return NoAction. Subscribing to OnPeriodicPoll turns on polling, and
 * NotifyDevicePollReady then raises it with at most one poll running at a time. Subscribing to
 * OnFileDropped turns on drag and drop and passes handlers the path of the first dropped file. The
 * class also supplies property-change, UI-thread and message helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Views;

public abstract class AbstractScreen : UserControl, INotifyPropertyChanged
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Guards the add and remove accessors of both custom events.
    /// </summary>
    private readonly object _eventSync = new object();
    private bool _isReadOnlyEnabled;

    public abstract string Title { get; }

    public abstract bool ShowDefaultButton { get; }

    public abstract bool ShowApplyButton { get; }

    public abstract bool ShowReadButton { get; }

    public abstract bool ShowUseLastConfigButton { get; }

    public abstract bool CanBeReadonly { get; }

    /// <summary>
    /// Required modes to enable a screen
    /// </summary>
    public abstract ToolsModes RequiredPermissionLevel { get; }

    public abstract AppModes SupportedAppModes { get; }

    /// <summary>
    /// Minimum required firmware installed on the device
    /// </summary>
    public abstract Revlev MinimumFirmware { get; }

    /// <summary>
    /// Periodic event triggered every 3 seconds
    /// </summary>
    private event EventHandler _onPeriodicPoll;

    private event EventHandler<string> _onFileDropped;

    /// <summary>
    /// It has one slot, so a poll that arrives while another is running is dropped rather than
    /// queued.
    /// </summary>
    private readonly SemaphoreSlim _singlePollSem;

    protected AbstractScreen()
    {
        PreviewDrop += HandlePreviewDrop;
        PreviewDragEnter += HandlePreviewDragEnter;
        PreviewDragOver += HandlePreviewDragOver;
        _singlePollSem = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Adding a handler turns AllowDrop on; removing any handler turns it off, whatever other
    /// handlers remain.
    /// </summary>
    protected event EventHandler<string> OnFileDropped
    {
        add
        {
            lock (_eventSync)
            {
                AllowDrop = true;
                _onFileDropped += value;
            }
        }
        remove
        {
            lock (_eventSync)
            {
                AllowDrop = false;
                _onFileDropped -= value;
            }
        }
    }

    /// <summary>
    /// Adding a handler turns polling on and removing any handler turns it off, in the same way as
    /// OnFileDropped.
    /// </summary>
    protected event EventHandler OnPeriodicPoll
    {
        add
        {
            lock (_eventSync)
            {
                IsPeriodicPollingEnabled = true;
                _onPeriodicPoll += value;
            }
        }
        remove
        {
            lock (_eventSync)
            {
                IsPeriodicPollingEnabled = false;
                _onPeriodicPoll -= value;
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public virtual bool IsPeriodicPollingEnabled { get; private set; }

    public bool IsVisibleToUser { set; get; }

    public bool IsReadOnlyEnabled
    {
        get => _isReadOnlyEnabled;
        set => SetProperty(ref _isReadOnlyEnabled, value);
    }

    /// <summary>
    /// The default actions, here and below, return NoAction; screens that show the matching button
    /// override them.
    /// </summary>
    public virtual Task<ScreenResult> ReadFromDevice()
    {
        return Task.Factory.StartNew(() => ScreenResult.NoAction);
    }

    public virtual Task<ScreenResult> WriteDefaultSettings()
    {
        return Task.Factory.StartNew(() => ScreenResult.NoAction);
    }

    public virtual Task<ScreenResult> WriteSettingsToDevice()
    {
        return Task.Factory.StartNew(() => ScreenResult.NoAction);
    }

    public virtual Task<ScreenResult> UseLastConfig()
    {
        return Task.Factory.StartNew(() => ScreenResult.NoAction);
    }

    public bool IsScreenSupportedByTarget(Revlev target)
    {
        // A screen is supported when its minimum firmware is at or below the target revision.
        return MinimumFirmware <= target;
    }

    /// <summary>
    /// Invoked when the screen becomes visible, update logic can be added here
    /// </summary>
    public virtual Task<ScreenResult> OnScreenEnterAsync()
    {
        return Task.FromResult(ScreenResult.NoAction);
    }

    /// <summary>
    /// Invoked when the screen is no longer in visible region, clean up logic should be added here
    /// </summary>
    public virtual Task<ScreenResult> OnScreenExitAsync()
    {
        return Task.FromResult(ScreenResult.NoAction);
    }

    /// <summary>
    /// Polls the device periodically
    /// </summary>
    public void NotifyDevicePollReady()
    {
        if (IsPeriodicPollingEnabled)
        {
            // Wait(0) does not block: if a poll already holds the semaphore, this call returns at
            // once.
            if (!_singlePollSem.Wait(0))
            {
                return;
            }

            try
            {
                // The handlers run on the calling thread; any exception is logged, and the finally
                // block frees the semaphore for the next tick.
                _onPeriodicPoll?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log.Error(e, "periodic device polling handler failed");
            }
            finally
            {
                _singlePollSem.Release();
            }
        }
    }

    protected Task<Revlev> GetCurrentRevlevAsync()
    {
        var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        // With no selected device this returns a null Task rather than a task, so callers must
        // check the result before awaiting it.
        if (device == null) return null;
        return device.GetFirmwareRevisionAsync();
    }

    /// <summary>
    /// An equal value returns false and raises nothing; otherwise the field is stored, onChanged
    /// runs, PropertyChanged fires, and true is returned.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "",
        Action onChanged = null)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        onChanged?.Invoke();
        NotifyPropertyChanged(propertyName);
        return true;
    }

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void DoOnUIThread(Action action)
    {
        if (!Dispatcher.CheckAccess())
        {
            // Unlike the main window's helper, Invoke blocks the calling thread until the action
            // has run on the UI thread.
            Dispatcher.Invoke(action);
            return;
        }

        action();
    }

    protected async Task ShowMessageAsync(string title, string message)
    {
        // No dialog appears when the application's main window is not a MainWindow.
        if (Application.Current.MainWindow is not MainWindow mainWindow) return;
        await mainWindow.ShowMessageAsync(title, message);
    }

    private void HandlePreviewDragOver(object sender, DragEventArgs e)
    {
        if (AllowDrop)
        {
            // Marking drag-over as handled while drops are allowed stops the default handling from
            // resetting the drag state.
            e.Handled = true;
        }
    }

    private void HandlePreviewDragEnter(object sender, DragEventArgs e)
    {
        if (AllowDrop)
        {
            e.Effects = DragDropEffects.Copy;
        }
    }

    private void HandlePreviewDrop(object sender, DragEventArgs e)
    {
        if (!AllowDrop || _onFileDropped == null) return;
        // Non-file data and empty file lists are ignored, and a multi-file drop passes on only the
        // first path.
        if (e.Data.GetData((DataFormats.FileDrop)) is not string[] files || files.Length < 1) return;
        var selectedFile = files[0];
        _onFileDropped.Invoke(this, selectedFile);
        e.Handled = true;
    }

    protected static ScreenResult ReturnCodeToScreenResult(ReturnCode code)
    {
        // Every code other than Success maps to Failure.
        return code == ReturnCode.Success ? ScreenResult.Success : ScreenResult.Failure;
    }
}
