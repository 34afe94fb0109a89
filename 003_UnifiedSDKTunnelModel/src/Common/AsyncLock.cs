/*
 * Gives mutual exclusion to both synchronous and async callers, using a SemaphoreSlim with a
 * single slot. Every Lock and LockAsync overload waits for the slot and returns a Releaser;
 * disposing the Releaser gives the slot back, so the lock lasts for a using block. The timed
 * overloads turn a failed wait into a TimeoutException. DisposeAsync first waits for any current
 * holder before the semaphore is disposed.
 */
using UnifiedSDK.Tunnel.Model.Extensions;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace UnifiedSDK.Tunnel.Model.Common
{
    [DebuggerDisplay("Current Count = {CurrentCount}")]
    internal sealed class AsyncLock : IAsyncDisposable, IDisposable
    {
        /// <summary>
        /// Initial and maximum count are both 1, so CurrentCount is 1 when the lock is free and 0
        /// while it is held.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new(1, 1);

        private bool isDisposed;

        public int CurrentCount => semaphore.CurrentCount;

        public Releaser Lock()
        {
            semaphore.Wait();
            return new Releaser(this);
        }

        public Releaser Lock(CancellationToken token)
        {
            // If the token is cancelled during the wait, the semaphore throws
            // OperationCanceledException and no Releaser is created.
            semaphore.Wait(token);
            return new Releaser(this);
        }

        /// <summary>
        /// A TimeoutException is thrown when the timeout
        /// expires without acquiring the lock.
        /// </summary>
        public Releaser Lock(TimeSpan timeout)
        {
            // Wait returns false on timeout; throwing here means the caller never gets a Releaser
            // for a slot it did not take.
            if (!semaphore.Wait(timeout))
            {
                throw new TimeoutException();
            }
            return new Releaser(this);
        }

        public Releaser Lock(TimeSpan timeout, CancellationToken token)
        {
            if (!semaphore.Wait(timeout, token))
            {
                throw new TimeoutException();
            }
            return new Releaser(this);
        }

        public ValueTask<Releaser> LockAsync()
        {
            return LockWaitingHelper(semaphore.WaitAsync());
        }

        public ValueTask<Releaser> LockAsync(CancellationToken token)
        {
            return LockWaitingHelper(semaphore.WaitAsync(token));
        }

        /// <summary>
        /// As with the sync overload, a timed-out wait throws a TimeoutException.
        /// </summary>
        public ValueTask<Releaser> LockAsync(TimeSpan timeout)
        {
            return TimedLockWaitingHelper(semaphore.WaitAsync(timeout));
        }

        public ValueTask<Releaser> LockAsync(TimeSpan timeout, CancellationToken token)
        {
            return TimedLockWaitingHelper(semaphore.WaitAsync(timeout, token));
        }

        public async ValueTask DisposeAsync()
        {
            if (!isDisposed)
            {
                // This waits out the current holder. The Releaser it gets is dropped because the
                // semaphore is disposed right after.
                await LockAsync().ConfigureAwait(false);
            }

            Dispose();
        }

        public void Dispose()
        {
            // The flag turns repeated Dispose calls, including the one from DisposeAsync, into
            // no-ops.
            if (!isDisposed)
            {
                semaphore.Dispose();
                isDisposed = true;
            }
        }

        private async ValueTask<Releaser> LockWaitingHelper(Task waitTask)
        {
            await waitTask.ConfigureAwait(false);
            return new Releaser(this);
        }

        private async ValueTask<Releaser> TimedLockWaitingHelper(Task<bool> waitTask)
        {
            // WaitAsync with a timeout completes with false when time runs out, which maps to
            // TimeoutException as in the sync overloads.
            if (!await waitTask.ConfigureAwait(false))
            {
                throw new TimeoutException();
            }
            return new Releaser(this);
        }

        /// <summary>
        /// Holds only a reference to the owning lock. Pair each acquisition with exactly one
        /// Dispose, usually through using.
        /// </summary>
        public readonly struct Releaser :
            IDisposable
        {
            private readonly AsyncLock @lock;

            internal Releaser(AsyncLock @lock)
            {
                this.@lock = @lock;
            }

            public void Dispose()
            {
                @lock.semaphore.ReleaseSafely();
            }
        }
    }
}
