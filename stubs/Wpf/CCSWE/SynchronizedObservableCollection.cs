// Stand-in for CCSWE.Core's SynchronizedObservableCollection (not served by NuGet here), written for
// this project from its callers, only the members PlatinumTools calls.
using System.Collections;
using System.Collections.ObjectModel;

namespace CCSWE.Collections.ObjectModel;

/// <summary>
/// An observable collection that any thread may use: changes run one at a time on the thread that
/// created it (where a view may be bound to it), and enumeration works on a snapshot.
/// </summary>
public class SynchronizedObservableCollection<T> : ObservableCollection<T>, IEnumerable<T>
{
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;
    private readonly object _lock = new();

    /// <summary>Removes every item the predicate matches; true when any was removed.</summary>
    public bool Remove(Func<T, bool> predicate)
    {
        bool removed = false;
        Run(() =>
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (!predicate(this[i])) continue;
                base.RemoveItem(i);
                removed = true;
            }
        });
        return removed;
    }

    // Add reads Count before the change runs; another thread's removal in between must not leave the
    // index past the end.
    protected override void InsertItem(int index, T item) => Run(() => base.InsertItem(Math.Min(index, Count), item));

    protected override void RemoveItem(int index) => Run(() => base.RemoveItem(index));

    protected override void SetItem(int index, T item) => Run(() => base.SetItem(index, item));

    protected override void MoveItem(int oldIndex, int newIndex) => Run(() => base.MoveItem(oldIndex, newIndex));

    protected override void ClearItems() => Run(base.ClearItems);

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        lock (_lock) return Items.ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<T>)this).GetEnumerator();

    private void Run(Action change)
    {
        if (_context is null || SynchronizationContext.Current == _context)
        {
            lock (_lock) change();
        }
        else
        {
            _context.Send(_ => { lock (_lock) change(); }, null);
        }
    }
}
