using PlatinumTools.Core;
using ZenvoVo.Core;

namespace PlatinumTools.ViewModels;

/// <summary>
/// Helper class to fake the flash update write progress reports.
/// </summary>
/// <param name="totalExpectedDuration">How long we expect the write stage to should up to last.</param>
internal class FlashWriteProgressHelper(TimeSpan totalExpectedDuration)
{
	private readonly TimeSpan _totalExpectedDuration = totalExpectedDuration;
	private readonly DateTime _startUpload = DateTime.Now;

	public bool IsRunning { get; set; } = false;

	/// <summary>
	/// Reports roughly one step per second until the remaining time is used up. Example: 60 s
	/// budget, 15 s upload gives 45 ticks of 1/45 each, ending near 1.0.
	/// </summary>
	public async Task StartWriteStage(IProgressMonitor monitor)
	{
		var uploadDuration = DateTime.Now - this._startUpload;
		var expectedFinishTime = this._totalExpectedDuration - uploadDuration;
		// If the upload alone exceeded the expected duration, no write progress is reported and
		// IsRunning stays false.
		if (expectedFinishTime.TotalSeconds <= 0)
		{
			return;
		}

		this.IsRunning = true;
		int updatesCount = (int)Math.Ceiling(expectedFinishTime.TotalSeconds);
		double step = 1 / expectedFinishTime.TotalSeconds;
		double progress = 0.0;
		await PeriodicAction.Execute(() =>
		{
			if (this.IsRunning)
			{
				monitor.ReportProgress(progress);
				progress += step;
			}
		}, TimeSpan.FromSeconds(1), updatesCount);
	}
}
