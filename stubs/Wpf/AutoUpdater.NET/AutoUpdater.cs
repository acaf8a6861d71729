// Stand-in for Autoupdater.NET (AutoUpdaterDotNET; the package is not served by NuGet here), written
// for this project from its callers, only the members PlatinumTools calls.
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

/// <summary>The outcome of one update check.</summary>
public class UpdateInfoEventArgs : EventArgs
{
    public bool IsUpdateAvailable { get; init; }

    /// <summary>The latest version, as the update feed gives it.</summary>
    public string? CurrentVersion { get; init; }

    /// <summary>The version of the running program.</summary>
    public Version? InstalledVersion { get; init; }

    /// <summary>Where the feed says the latest version can be downloaded.</summary>
    public string? DownloadURL { get; init; }
}

public static class AutoUpdater
{
    private static readonly HttpClient Http = new();

    /// <summary>Receives each check's outcome; a check that failed arrives as null.</summary>
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs? args);

    /// <summary>When nobody handles it, a found update is offered in the simple update form.</summary>
    public static event CheckForUpdateEventHandler? CheckForUpdateEvent;

    /// <summary>A mandatory update is offered without the choice to take it later.</summary>
    public static bool Mandatory;

    /// <summary>Kept for the callers; the simple update form has no skip choice.</summary>
    public static bool ShowSkipButton = true;

    /// <summary>
    /// Reads the update feed (XML with a version and a download url) in the background and compares
    /// its version with the running program's (or the given assembly's) version.
    /// </summary>
    public static void Start(string appCast, Assembly? myAssembly = null)
        => _ = CheckAsync(appCast, (myAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version);

    private static async Task CheckAsync(string appCast, Version? installed)
    {
        UpdateInfoEventArgs? args = null;
        try
        {
            XDocument feed = XDocument.Parse(await Http.GetStringAsync(appCast));
            string? latest = feed.Descendants("version").FirstOrDefault()?.Value.Trim();
            args = new UpdateInfoEventArgs
            {
                CurrentVersion = latest,
                InstalledVersion = installed,
                DownloadURL = feed.Descendants("url").FirstOrDefault()?.Value.Trim(),
                IsUpdateAvailable = installed is not null && Version.TryParse(latest, out Version? version) && version > installed,
            };
        }
        catch (Exception)
        {
            // An unreachable or unreadable feed leaves args null.
        }

        if (CheckForUpdateEvent is not null) CheckForUpdateEvent(args);
        else if (args is { IsUpdateAvailable: true }) ShowUpdateForm(args);
    }

    /// <summary>Offers the update; true when the user chose to download it and its link was opened.</summary>
    public static bool ShowUpdateForm(UpdateInfoEventArgs args)
    {
        MessageBoxResult answer = MessageBox.Show(
            $"Version {args.CurrentVersion} is available; version {args.InstalledVersion} is installed.\n\nDownload it now?",
            "Update available", Mandatory ? MessageBoxButton.OK : MessageBoxButton.YesNo, MessageBoxImage.Information);
        if (answer is not (MessageBoxResult.OK or MessageBoxResult.Yes) || string.IsNullOrEmpty(args.DownloadURL)) return false;
        Process.Start(new ProcessStartInfo(args.DownloadURL) { UseShellExecute = true });
        return true;
    }
}
