/*
 * A control that takes one file path, either by drag and drop or from a browse dialog, and reports
 * it through events. Both routes clear the current path first and then call SetSelectedPath, which
 * logs the path, stores it and enables the action button. Then they raise DragDropped or
 * BrowseCompleted. The action button raises FileActionClicked with whatever SelectedPath holds at
 * that moment. Every property setter goes through SetProperty, so bindings on the self-assigned
 * DataContext are notified only when a value really changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace PlatinumTools.Controls;

public partial class DragOrBrowseLoaderControl : UserControl, INotifyPropertyChanged
{

    /// <summary>
    /// Receives status text such as drop notices and "Selected file: ..." lines; the control never
    /// shows these itself.
    /// </summary>
    public event EventHandler<FileMessageEventArgs>? OnLoggedMessage;
    public event EventHandler<FileActionEventArgs>? OnFileBrowseCompleted;
    public event EventHandler<FileActionEventArgs>? OnFileActionClicked;
    public event EventHandler<FileActionEventArgs>? OnFileDragDropped;

    private bool _isActionButtonEnabled;
    private FileActionTypeHint _fileTypeHint;
    private string _browseText = "Browse";
    private string _actionText = "Call ActionText = \"Your String\"";
    private string _watermarkContent = "Drag File Here\n-or-\nClick Browse to Select File";
    private string _actionButtonToolTip = "Click to apply";
    /// <summary>
    /// Passed to the dialog as the starting folder and replaced after each browse that returns a
    /// path.
    /// </summary>
    private string _lastUsedDirectory = string.Empty;
    private string _selectedPath = string.Empty;
    private string _fileFilter = string.Empty;

    public DragOrBrowseLoaderControl()
    {
        InitializeComponent();
        DataContext = this;
    }

    public string FileFilter
    {
        get => _fileFilter;
        set => SetProperty(ref _fileFilter, value);
    }

    public string LastUsedDirectory
    {
        get => _lastUsedDirectory;
        set => SetProperty(ref _lastUsedDirectory, value);
    }

    public string SelectedPath
    {
        get => _selectedPath;
        set => SetProperty(ref _selectedPath, value);
    }

    public FileActionTypeHint FileTypeHint
    {
        get => _fileTypeHint;
        set => SetProperty(ref _fileTypeHint, value);
    }

    public string BrowseText
    {
        get => _browseText;
        set => SetProperty(ref _browseText, value);
    }

    public string WatermarkContent
    {
        get => _watermarkContent;
        set => SetProperty(ref _watermarkContent, value);
    }

    public string ActionText
    {
        get => _actionText;
        set => SetProperty(ref _actionText, value);
    }

    public bool IsActionButtonEnabled
    {
        get => _isActionButtonEnabled;
        set => SetProperty(ref _isActionButtonEnabled, value);
    }

    public string ActionButtonToolTip
    {
        get => _actionButtonToolTip;
        set => SetProperty(ref _actionButtonToolTip, value);
    }

    protected void RaiseLoggedEvent(FileMessageEventArgs e)
    {
        OnLoggedMessage?.Invoke(this, e);
    }

    protected void RaiseBrowseCompletedEvent(FileActionEventArgs e)
    {
        OnFileBrowseCompleted?.Invoke(this, e);
    }

    protected void RaiseFileActionEvent(FileActionEventArgs e)
    {
        OnFileActionClicked?.Invoke(this, e);
    }

    protected void RaiseFileDragDropped(FileActionEventArgs e)
    {
        OnFileDragDropped?.Invoke(this, e);
    }

    /// <summary>
    /// The path is cleared before the data is checked, so a drop with no file list or an empty one
    /// leaves the action button disabled. It also raises no drop event and leaves the event
    /// unhandled. If three files are dropped, one notice reports "3 files were passed" and only
    /// paths[0] is used.
    /// </summary>
    void FileNameSelected_PreviewDrop(object sender, DragEventArgs e)
    {
        RaiseLoggedEvent(new FileMessageEventArgs("Launched from DragDrop"));

        ClearSelectedPath();
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths || paths.Length < 1) return;
        if (paths.Length > 1)
        {
            RaiseLoggedEvent(new FileMessageEventArgs(paths.Length + " files were passed. Only using " + paths[0] + " as target. I hope that's ok!"));
        }
        var path = paths[0];

        SetSelectedPath(path);
        RaiseFileDragDropped(new FileActionEventArgs(path));
        e.Handled = true;
    }

    /// <summary>
    /// Handling drag-over here keeps later handlers in the route from acting on it while a file is
    /// dragged across.
    /// </summary>
    void FileNameSelected_PreviewDragOver(object sender, DragEventArgs e)
    {
        e.Handled = true;
    }

    void FileNameSelected_PreviewDragEnter(object sender, DragEventArgs e)
    {
        e.Effects = DragDropEffects.Copy;
    }

    /// <summary>
    /// The button is enabled only between SetSelectedPath and the next ClearSelectedPath, so the
    /// path sent here is normally one that was set by drop, browse or the host.
    /// </summary>
    void Action_Click(object sender, RoutedEventArgs e)
    {
        RaiseFileActionEvent(new FileActionEventArgs(SelectedPath));
    }

    /// <summary>
    /// Clearing happens before the dialog opens. A cancelled or empty selection therefore leaves no
    /// path, a disabled button and no event. GetDirectoryName can return null, for a root path for
    /// example, and in that case the last folder is kept.
    /// </summary>
    void Browse_Click(object sender, RoutedEventArgs e)
    {
        ClearSelectedPath();
        var path = FileHelper.SelectFile(FileFilter, FileHelper.SelectionMode.Open, "", LastUsedDirectory);
        if (string.IsNullOrEmpty(path)) return;

        var directory = System.IO.Path.GetDirectoryName(path);
        if (directory != null) LastUsedDirectory = directory;

        SetSelectedPath(path);
        RaiseBrowseCompletedEvent(new FileActionEventArgs(path));
    }

    /// <summary>
    /// Public so a host can set a path without drop or browse. It logs through the format overload,
    /// where "Selected file: {0}" with "a.txt" gives "Selected file: a.txt".
    /// </summary>
    public void SetSelectedPath(string filePath)
    {
        RaiseLoggedEvent(new FileMessageEventArgs("Selected file: {0}", filePath));

        SelectedPath = filePath;
        IsActionButtonEnabled = true;
    }

    public void ClearSelectedPath()
    {
        SelectedPath = string.Empty;
        IsActionButtonEnabled = false;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Returns false and raises nothing when the default comparer finds the values equal. For
    /// example, clearing an already empty SelectedPath sends no notification. Otherwise it stores
    /// the value, runs onChanged, and then notifies using the caller's property name.
    /// </summary>
    bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        Action? onChanged = null)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;

        if (onChanged != null) onChanged();

        NotifyPropertyChanged(propertyName);
        return true;
    }

    void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Carries the chosen path to subscribers of the browse, drop and action events.
/// </summary>
public class FileActionEventArgs(string path) : EventArgs
{
    public string FilePath { get; } = path;
}

public class FileMessageEventArgs(string msg) : EventArgs
{
    /// <summary>
    /// Runs string.Format, so braces in the format must match the arguments. A call with a single
    /// string binds to the primary constructor and keeps its braces as typed.
    /// </summary>
    public FileMessageEventArgs(string format, params object[] args)
        : this(string.Format(format, args))
    { }

    public string Message { get; } = msg;
}
