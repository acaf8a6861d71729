namespace PlatinumTools.Core;

/// <summary>
/// Runs an action once after a delay.
/// </summary>
public static class DelayedExecution
{
    public static async Task Execute(Action action, TimeSpan delay)
    {
        await Task.Delay(delay);
        action();
    }
}
