/*
 * Starts the WPF application: it logs the version, keeps a single running instance, builds and
 * applies the theme, ensures the per-user data directory exists, hooks unhandled-exception
 * reporting and starts the update check. A named mutex and a named auto-reset event are shared
 * across processes. The first instance owns the mutex and listens on the event, while a later
 * instance signals the event and shuts down. Unhandled exceptions from the app domain and from the
 * dispatcher both go to ReportError, which logs them as fatal and shows a message box.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using ControlzEx.Theming;

using AutoUpdaterDotNET;

using PlatinumTools.Views;

using NLog;


namespace PlatinumTools;

public partial class App : Application
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    public static readonly string AutoUpdateUrl = "https://updates.vendor.example/apps/PlatinumTools/autoupdater.xml";
    public static readonly string devUrl = "https://updates.vendor.example/apps/PlatinumTools/develop/autoupdater.xml";

    /// <summary>
    /// Both names are fixed strings, so every instance of the program opens the same system-wide
    /// mutex and event.
    /// </summary>
    private const string UniqueEventName = "{2429CB67-2A69-4CF9-90A9-FC2D11A8ACD2}";
    private const string UniqueMutexName = "{F3BEBED1-9664-439B-A805-C118844AE30A}";
    private EventWaitHandle? _eventWaitHandle = null;
    private Mutex? _mutex = null;

    public static DirectoryInfo AppDataDirectory { get; } = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sample Vendor Inc", "Platinum Acceptor Tools"));

    /// <summary>
    /// Throws if the assembly has no AssemblyFileVersionAttribute, because the null-forgiving
    /// lookup is dereferenced directly.
    /// </summary>
    public static string Version => typeof(App).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()!.Version;

    protected override void OnStartup(StartupEventArgs e)
    {
        Log.Info("application v{Version} starting", Version);
        MakeSingleInstance();

        InitializeTheme();
        InitializeUserDataDirectory();
        
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        try
        {
            Log.Info("Checking for updates...");
            // Builds whose assembly name contains "Unsigned" use the develop update feed; every
            // other build uses the production feed, including one whose name cannot be read.
            if (Assembly.GetExecutingAssembly()?.GetName()?.Name?.Contains("Unsigned") ?? false)
            {
                Log.Info("Using develop route...");
                AutoUpdater.Start(devUrl);
            }
            else
            {
                Log.Info("Using production route...");
                AutoUpdater.Start(AutoUpdateUrl);
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, and startup carries on without an update check.
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// This value is handed to the dispatcher as Handled, so after the report WPF still treats
    /// dispatcher exceptions as unhandled.
    /// </summary>
    private bool DoHandleException => false;

    private void InitializeTheme()
    {
        Color color = Color.FromRgb(0x01, 0x30, 0x88);

        Theme darkTheme = RuntimeThemeGenerator.Current.GenerateRuntimeTheme("Dark", color)!;
        Theme lightTheme = RuntimeThemeGenerator.Current.GenerateRuntimeTheme("Light", color)!;

        ThemeManager.Current.AddTheme(darkTheme);
        ThemeManager.Current.AddTheme(lightTheme);

        ThemeManager.Current.ChangeTheme(this, lightTheme.Name);
    }

    private void InitializeUserDataDirectory()
    {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
        // An existing directory is left as it is; if creating it fails, the user is warned and
        // startup continues.
        if (Directory.Exists(AppDataDirectory.FullName)) return;

        try
        {
            AppDataDirectory.Create();
        }
        catch
        {
            _ = MessageBox.Show("Failed to create user data directory. Logs will not be saved.");
        }
#pragma warning restore IDE0059 // Unnecessary assignment of a value
    }

    private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        ReportError(e.Exception);
        e.Handled = DoHandleException;
    }

    private static void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs args)
    {
        // ExceptionObject is typed as object and may not be an Exception; in that case only a
        // fatal line with no details is logged.
        if (args.ExceptionObject is Exception ex)
            ReportError(ex);
        else
            Log.Fatal("We intercepted an exception but cannot get any information out of it.");
    }

    private static void ReportError(Exception e)
    {
        Log.Fatal(e, "Major failure: {Message}", e.Message);
        _ = MessageBox.Show("This application has encountered a problem and will need to close. Please send your log file to support@vendor.example", "Error");
    }

    private void MakeSingleInstance()
    {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
        // isOwned is true only when this call created the mutex, which marks the first running
        // instance.
        _mutex = new Mutex(true, UniqueMutexName, out bool isOwned);
        _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);
#pragma warning restore IDE0059 // Unnecessary assignment of a value

        GC.KeepAlive(_mutex);

        if (isOwned)
        {
            Thread thread = new(new ThreadStart(() => {
                // Because the event is auto-reset, each Set from a later instance releases one
                // WaitOne. The window raise is marshalled to the UI thread because this loop runs
                // on a background thread.
                while (_eventWaitHandle.WaitOne())
                {
                    Current.Dispatcher?.BeginInvoke(new Action(() =>
                    {
                        ((MainWindow?)Current.MainWindow)?.BringToForeground();
                    }));
                }
            })) { IsBackground = true };

            thread.Start();
        }
        else
        {
            // Wakes the first instance's listener so it brings its window forward, then this
            // instance exits.
            _eventWaitHandle.Set();
            Shutdown();
        }
    }
}
