using System;
using System.Net.Sockets;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a socket resource.
/// </summary>
[Serializable]
public class Socket
{
    /// <summary>
    /// Local address where the daemon has opened the socket.
    /// </summary>
    public string LocalAddress { get; set; }

    /// <summary>
    /// Destination address.
    /// </summary>
    public string RemoteAddress { get; set; }

    /// <summary>
    /// Protocol type.
    /// </summary>
    public ProtocolType ProtocolType { get; set; }
}
