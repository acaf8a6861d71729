using System.Diagnostics;
using System.IO;

namespace PlatinumTools.Utilities;

/// <summary>
/// A folder of the tool's own files under the user data directory (<see cref="App.AppDataDirectory"/>),
/// or a named folder inside it. The folder is created when it is first written or shown.
/// </summary>
public class DataDirectory
{
    private readonly string _path;

    public DataDirectory() : this(string.Empty)
    {
    }

    public DataDirectory(string subDirectory)
    {
        _path = Path.Combine(App.AppDataDirectory.FullName, subDirectory);
    }

    public bool Exists(string fileName) => File.Exists(Path.Combine(_path, fileName));

    public Task<string> ReadTextAsync(string fileName) => File.ReadAllTextAsync(Path.Combine(_path, fileName));

    /// <summary>
    /// The content is only built once the folder exists, just before it is written.
    /// </summary>
    public Task WriteTextAsync(string fileName, Func<string> content)
    {
        Directory.CreateDirectory(_path);
        return File.WriteAllTextAsync(Path.Combine(_path, fileName), content());
    }

    /// <summary>
    /// Opens the folder in the file browser.
    /// </summary>
    public void Show()
    {
        Directory.CreateDirectory(_path);
        Process.Start(new ProcessStartInfo(_path) { UseShellExecute = true });
    }
}
