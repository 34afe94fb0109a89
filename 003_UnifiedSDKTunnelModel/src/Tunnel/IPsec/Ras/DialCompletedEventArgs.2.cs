/*
 * Result of one dial attempt: the handle, any error, and whether it connected or timed out. The
 * first constructor takes Cancelled directly and stores CancellationToken.None. The second derives
 * Cancelled from the token's IsCancellationRequested, so Dialer, which passes a default token on
 * errors and success, always reports Cancelled as false there.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
	internal sealed class DialCompletedEventArgs : AsyncCompletedEventArgs
	{
		public DialCompletedEventArgs(ConnectionHandle handle, Exception error, bool cancelled, bool timedOut,
									  bool connected, object userState)
			: base(error, cancelled, userState)
		{
			Handle = handle;
			TimedOut = timedOut;
			Connected = connected;
			CancellationToken = CancellationToken.None;
		}

		public DialCompletedEventArgs(ConnectionHandle handle, Exception error, bool timedOut,
									  bool connected, object userState, CancellationToken cancellationToken)
			: base(error, cancellationToken.IsCancellationRequested, userState)
		{
			Handle = handle;
			TimedOut = timedOut;
			Connected = connected;
			CancellationToken = cancellationToken;
		}

		public ConnectionHandle Handle { get; }

		public bool TimedOut { get; }

		public bool Connected { get; }

		public CancellationToken CancellationToken { get; }
	}
}
