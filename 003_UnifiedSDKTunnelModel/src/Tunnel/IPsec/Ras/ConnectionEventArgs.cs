/*
 * Carries the IConnection that a connection event refers to.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
	internal sealed class ConnectionEventArgs : EventArgs
	{
		public ConnectionEventArgs(IConnection connection)
		{
			Connection = connection;
		}

		public IConnection Connection { get; }
	}
}
