/*
 * Registers an auto-reset event with the thread pool so the callback runs with the given state
 * each time the event is signaled, with no timeout, until disposal. SafeWaitHandle exposes the
 * event handle so native code can signal it.
 */
using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop
{
    internal sealed class WaitCallbackHandler : IDisposable
    {
        private readonly AutoResetEvent @event;
        private readonly RegisteredWaitHandle registeredWaitHandle;

        internal WaitCallbackHandler(WaitOrTimerCallback callback, object state)
        {
            @event = new AutoResetEvent(false);
            registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                waitObject: @event,
                callBack: callback,
                state: state,
                millisecondsTimeOutInterval: -1,
                executeOnlyOnce: false
            );
        }

        internal SafeWaitHandle SafeWaitHandle => @event.SafeWaitHandle;

        public void Dispose()
        {
            // The wait is unregistered before the event is disposed.
            registeredWaitHandle.Unregister(@event);
            @event.Dispose();
        }
    }
}
