/*
 * A menu bar that turns each menu item click into a matching public event, with the control as
 * sender. The control does nothing else itself, and hosts subscribe to these events to reboot,
 * clone or load configuration, reconnect, show logs and similar actions. Only ghost mode carries
 * data: the clicked item's checked state. Every handler uses a null-conditional invoke, so a click
 * on an item nobody has subscribed to has no effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumTools.Controls;

public partial class MenuBarControl : UserControl
{
    public MenuBarControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// These events pass EventArgs.Empty, so a subscriber learns only which item was clicked.
    /// </summary>
    public event EventHandler? OnReboot;
    
    public event EventHandler? OnCloneConfigJson;
    public event EventHandler? OnCloneConfigBinary;
    public event EventHandler? OnLoadConfig;

    public event EventHandler? OnExit;

    public event EventHandler? OnDisconnect;
    public event EventHandler? OnReconnect;

    public event EventHandler? OnShowLogs;

    public event EventHandler? OnCheckForUpdates;

    public event EventHandler? OnAbout;
    public event EventHandler? OnLicenses;

    public event EventHandler? OnLocateId;

    public event EventHandler? OnShowDrivers;

    /// <summary>
    /// The bool is the item's IsChecked value at the moment Click is raised, so subscribers receive
    /// the state the user has just chosen.
    /// </summary>
    public event EventHandler<bool>? OnGhostMode;

    private void Reboot_Click(object sender, RoutedEventArgs e)
    {
        OnReboot?.Invoke(this, EventArgs.Empty);
    }

    private void CloneConfigJson_Click(object sender, RoutedEventArgs e)
    {
        OnCloneConfigJson?.Invoke(this, EventArgs.Empty);
    }

    private void CloneConfigBinary_Click(object sender, RoutedEventArgs e)
    {
        OnCloneConfigBinary?.Invoke(this, EventArgs.Empty);
    }

    private void LoadConfig_Click(object sender, RoutedEventArgs e)
    {
        OnLoadConfig?.Invoke(this, EventArgs.Empty);
    }

    private void GhostMode_Click(object sender, RoutedEventArgs e)
    {
        // A sender that is not a MenuItem raises nothing, because there is no checked state to
        // pass on.
        if (sender is MenuItem menuItem)
        {
            OnGhostMode?.Invoke(this, menuItem.IsChecked);
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        OnExit?.Invoke(this, EventArgs.Empty);
    }

    private void Disconnect_Click(object sender, RoutedEventArgs e)
    {
        OnDisconnect?.Invoke(this, EventArgs.Empty);
    }

    private void Reconnect_Click(object sender, RoutedEventArgs e)
    {
        OnReconnect?.Invoke(this, EventArgs.Empty);
    }

    private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
    {
        OnCheckForUpdates?.Invoke(this, EventArgs.Empty);
    }

    private void ShowLogs_Click(object sender, RoutedEventArgs e)
    {
        OnShowLogs?.Invoke(this, EventArgs.Empty);
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        OnAbout?.Invoke(this, EventArgs.Empty);
    }

    private void Licenses_Click(object sender, RoutedEventArgs e)
    {
        OnLicenses?.Invoke(this, EventArgs.Empty);
    }

    private void LocateId_Click(object sender, RoutedEventArgs e)
    {
        OnLocateId?.Invoke(this, EventArgs.Empty);
    }

    private void ShowDrivers_Click(object sender, RoutedEventArgs e)
    {
        OnShowDrivers?.Invoke(this, EventArgs.Empty);
    }
}
