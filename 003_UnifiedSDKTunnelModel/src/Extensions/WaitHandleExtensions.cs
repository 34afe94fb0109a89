/*
 * Turns a WaitHandle wait into a Task. The shorter overloads fill in an infinite timeout and no
 * cancellation. The last overload answers at once when the handle is already set, the timeout is
 * zero, or cancellation was already requested. Otherwise it registers a one-shot thread-pool wait
 * whose callback completes a TaskCompletionSource with true on signal and false on timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UnifiedSDK.Tunnel.Model.Extensions;

internal static class WaitHandleExtensions
{
    internal static Task WaitOneAsync(this WaitHandle handle)
    {
        // The bool result is dropped, and with an infinite timeout the task finishes only when the
        // handle is signaled.
        return WaitOneAsync(handle, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// The timeout is in milliseconds, so -1 becomes Timeout.InfiniteTimeSpan.
    /// </summary>
    internal static Task<bool> WaitOneAsync(this WaitHandle handle, int timeout)
    {
        return WaitOneAsync(handle, TimeSpan.FromMilliseconds(timeout), CancellationToken.None);
    }

    internal static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout)
    {
        return WaitOneAsync(handle, timeout, CancellationToken.None);
    }

    internal static Task<bool> WaitOneAsync(this WaitHandle handle, int timeout, CancellationToken cancellationToken)
    {
        return WaitOneAsync(handle, TimeSpan.FromMilliseconds(timeout), cancellationToken);
    }

    internal static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // A zero-time probe; on an auto-reset event a successful probe consumes the signal, just
        // as a full wait would.
        var isSet = handle.WaitOne(0);
        if (isSet)
        {
            return Task.FromResult(true);
        }

        if (timeout == TimeSpan.Zero)
        {
            return Task.FromResult(false);
        }

        // Cancellation requested before the call yields false. Cancellation during the wait
        // instead marks the task canceled, so awaiting it throws OperationCanceledException.
        if (cancellationToken.IsCancellationRequested)
        {
            return Task.FromResult(false);
        }

        return WaitInternalAsync(handle, timeout, cancellationToken);
    }

    private static async Task<bool> WaitInternalAsync(WaitHandle handle, TimeSpan timeout, CancellationToken token)
    {
        var tcs = new TaskCompletionSource<bool>();
        // Leaving the using blocks removes the token callback and then unregisters the thread-pool
        // wait, so neither stays registered once the await finishes.
        using (new ThreadPoolRegistration(handle, timeout, tcs))
        using (token.Register(state => ((TaskCompletionSource<bool>)state).TrySetCanceled(), tcs))
        {
            return await tcs.Task.ConfigureAwait(false);
        }
    }

    private static async Task<bool> WaitInternalAsync(WaitHandle handle, TimeSpan timeout)
    {
        var tcs = new TaskCompletionSource<bool>();
        using (new ThreadPoolRegistration(handle, timeout, tcs))
        {
            return await tcs.Task.ConfigureAwait(false);
        }
    }

    private sealed class ThreadPoolRegistration : IDisposable
    {
        private readonly RegisteredWaitHandle registeredWaitHandle;

        internal ThreadPoolRegistration(WaitHandle handle, TimeSpan timeout, TaskCompletionSource<bool> tcs)
        {
            // executeOnlyOnce is true, so the callback runs at most once, and a timeout maps to
            // false.
            registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut), tcs, timeout, true);
        }

        public void Dispose()
        {
            registeredWaitHandle.Unregister(null);
        }
    }
}
