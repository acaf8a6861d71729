namespace ZenvoVo.Core.Flashing;

/// <summary>
/// A monitor that drops every report.
/// </summary>
public class DevNullMonitor : IProgressMonitor
{
    public void ReportMessage(string format, params object[] args) { }

    public void ReportFailure(string format, params object[] args) { }

    public void ReportProgress(double progress) { }
}
