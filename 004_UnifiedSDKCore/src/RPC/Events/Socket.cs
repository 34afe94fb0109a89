/*
 * Describes a socket by local and remote address strings and a protocol. Inside this namespace the
 * name Socket resolves to this class, not to System.Net.Sockets.Socket.
 */
using System;
using System.Net.Sockets;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class Socket
	{
		public string LocalAddress { get; set; }
		public string RemoteAddress { get; set; }
		public ProtocolType ProtocolType { get; set; }
	}
}
