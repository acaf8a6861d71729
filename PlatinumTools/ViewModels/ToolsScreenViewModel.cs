using MahApps.Metro.Controls.Dialogs;
using NLog;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.ViewModels;

/// <summary>
/// Motor measurements on the selected acceptor. A motor calibration moves the transport motor and
/// reads back the tach log of that move; the stack run cycles the stacker motor. Results are shown
/// as modal messages.
/// </summary>
public class ToolsScreenViewModel : ObservableModel
{
    private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Tachs moved per measurement, the service center's default motor test length.
    /// </summary>
    private const int CalibrationTachs = 50;

    public Task CalibrateMotorAsync() => CalibrateAsync(CalibrationTachs);

    /// <summary>
    /// The same measurement with the transport motor run in reverse.
    /// </summary>
    public Task CalibrateRcMotorAsync() => CalibrateAsync(-CalibrationTachs);

    public async Task RunStackAsync()
    {
        if (GetAcceptor() is not { } acceptor)
        {
            return;
        }

        IsBusy = true;
        try
        {
            var timeMs = await acceptor.CycleStackerMotorAsync();
            ShowResult("Stack Result", $"Time to execute (Ms): {timeMs}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task CalibrateAsync(int tachs)
    {
        if (GetAcceptor() is not { } acceptor)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await acceptor.MoveTachsAsync(tachs);
            var count = await acceptor.GetTachLogCountAsync();
            var entries = (await acceptor.ReadTachLogEntriesAsync(count)).ToList();
            var result = Analyze(entries);
            Log.Info("motor calibration result: {Result}", result);
            ShowResult("Motor Calibration Result", result.ToString());
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The motor accelerates while each tach comes sooner than the one before; the tachs after that
    /// give the running speed. The tachs logged with the motor off or braking are those it took to
    /// stop.
    /// </summary>
    private static MotorCalibrationResult Analyze(IReadOnlyList<ScanTachLogEntry> entries)
    {
        var running = entries.Where(x => x.MotorState is MotorState.Forward or MotorState.Reverse).ToList();
        var accelerated = 1;
        while (accelerated < running.Count && running[accelerated].TachTime < running[accelerated - 1].TachTime)
        {
            accelerated++;
        }

        var afterAcc = running.Skip(accelerated).Select(x => (int)x.TachTime.TotalMicroseconds).DefaultIfEmpty().ToList();
        return new MotorCalibrationResult
        {
            AccTimeUs = running.Count == 0
                ? 0
                : (int)(running[accelerated - 1].TimeStamp - running[0].TimeStamp).TotalMicroseconds,
            AvgAfterAcc = (int)afterAcc.Average(),
            MinAfterAcc = afterAcc.Min(),
            MaxAfterAcc = afterAcc.Max(),
            TachsToStop = entries.Count(x => x.MotorState == MotorState.AllOff),
            TachsToStopBrake = entries.Count(x => x.MotorState == MotorState.AllBrake)
        };
    }

    private static PlatinumAcceptor? GetAcceptor()
    {
        if (ConnectionManager.Instance.SelectedDevice?.GetDevice() is PlatinumAcceptor acceptor)
        {
            return acceptor;
        }

        Log.Error("no compatible device detected, aborting motor test");
        return null;
    }

    private static void ShowResult(string title, string message)
    {
        PubSubManager.Instance.Notify(new ShowModalMessageEvent(title, message, MessageDialogStyle.Affirmative));
    }
}
