/*
 * Carries the outcome of a dial attempt: the connection handle, the error, the cancellation,
 * timeout and connected flags, and the caller's state object.
 */
using System;
using System.ComponentModel;
using System.Threading;

using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    internal sealed class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ConnectionHandle Handle { get; }

        public bool TimedOut { get; }

        public bool Connected { get; }

        public CancellationToken CancellationToken { get; }

        public DialCompletedEventArgs(ConnectionHandle handle, Exception error, bool cancelled, bool timedOut, bool connected, object userState)
            : base(error, cancelled, userState)
        {
            Handle = handle;
            TimedOut = timedOut;
            Connected = connected;
            // This overload takes cancellation as a plain flag, so there is no token to keep and
            // None is stored.
            CancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Cancelled is taken from the token at construction; if the token is cancelled later, the
        /// value does not change.
        /// </summary>
        public DialCompletedEventArgs(ConnectionHandle handle, Exception error, bool timedOut, bool connected, object userState, CancellationToken cancellationToken)
            : base(error, cancellationToken.IsCancellationRequested, userState)
        {
            Handle = handle;
            TimedOut = timedOut;
            Connected = connected;
            CancellationToken = cancellationToken;
        }
    }
}
