namespace PlatinumTools.Core;

/// <summary>
/// Runs an action after each interval, <c>count</c> times or, with no count, until cancelled.
/// </summary>
public static class PeriodicAction
{
    public static async Task Execute(Action action, TimeSpan interval, int count = -1,
        CancellationToken cancellationToken = default)
    {
        for (var i = 0; count < 0 || i < count; i++)
        {
            await Task.Delay(interval, cancellationToken)
                .ConfigureAwait(ConfigureAwaitOptions.ContinueOnCapturedContext | ConfigureAwaitOptions.SuppressThrowing);
            if (cancellationToken.IsCancellationRequested)
                return;
            action();
        }
    }
}
