namespace ZenvoVo.Core;

/// <summary>
/// Receives the progress of a long operation such as a firmware update.
/// </summary>
public interface IProgressMonitor
{
    void ReportMessage(string format, params object[] args);

    void ReportFailure(string format, params object[] args);

    /// <param name="progress">0 to 1</param>
    void ReportProgress(double progress);
}
