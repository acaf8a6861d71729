namespace PlatinumTools.Core.Events;

/// <summary>
/// One debounce period: waits, then hands whatever <see cref="Data" /> holds at that moment to the
/// callback once. Under KeepLast the hub replaces Data while the period runs.
/// </summary>
internal class BufferedEvent<TEvent>
{
    private readonly Action<TEvent> _callback;
    private readonly TimeSpan _period;

    public BufferedEvent(Action<TEvent> callback, TimeSpan period, TEvent data)
    {
        _callback = callback;
        _period = period;
        Data = data;
    }

    public BufferedRuleType RuleType { get; set; }

    public TEvent Data { get; set; }

    public async Task Execute()
    {
        await Task.Delay(_period);
        _callback(Data);
    }
}
