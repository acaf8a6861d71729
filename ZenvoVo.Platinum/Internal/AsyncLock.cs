/*
 * Gives mutual exclusion over a SemaphoreSlim that can be entered synchronously or asynchronously.
 * Each acquisition returns a DisposableLock whose Dispose releases one count, so callers hold it
 * in a using block. All waits observe the token given at construction.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Internal;

internal class AsyncLock
{
    /// <summary>
    /// Holds the factory for DisposableLock, whose constructor is private. DisposableLock's static
    /// constructor assigns it.
    /// </summary>
    private static Func<SemaphoreSlim, DisposableLock> s_newDisposableLock;
    private readonly SemaphoreSlim _sem;

    /// <summary>
    /// Forces DisposableLock's static constructor to run so the factory is set before any Lock
    /// call. Without this the delegate could still be null.
    /// </summary>
    static AsyncLock() => RuntimeHelpers.RunClassConstructor(typeof(DisposableLock).TypeHandle);

    public AsyncLock(CancellationToken token) : this(token, new SemaphoreSlim(1)) { }

    public AsyncLock(CancellationToken token, SemaphoreSlim sem)
    {
        // A semaphore that starts at zero would block the first Lock call.
        Ensure.IsValid(nameof(sem), sem.CurrentCount > 0, "Semaphore count is zero. You will deadlock.");

        Token = token;
        _sem = sem;
    }

    public CancellationToken Token { get; }

    public DisposableLock Lock()
    {
        _sem.Wait(Token);
        return s_newDisposableLock(_sem);
    }

    public async Task<DisposableLock> LockAsync()
    {
        await _sem.WaitAsync(Token);
        return s_newDisposableLock(_sem);
    }

    /// <summary>
    /// Cancellation while waiting is swallowed and the action is not run. An
    /// OperationCanceledException thrown by the action itself is swallowed too.
    /// </summary>
    public void LockedExec(Action action)
    {
        try
        {
            using var lockHandle = Lock();
            action();
        }
        catch (OperationCanceledException) { }
    }

    #region Nested type: DisposableLock

    internal class DisposableLock : IDisposable
    {
        private readonly SemaphoreSlim _sem;

        static DisposableLock() => s_newDisposableLock = sem => new DisposableLock(sem);

        private DisposableLock(SemaphoreSlim sem) => _sem = sem;

        public void Dispose() => _sem.Release();
    }

    #endregion
}
