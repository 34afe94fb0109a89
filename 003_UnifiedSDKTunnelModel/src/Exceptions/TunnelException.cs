/*
 * Base exception for tunnel failures that keeps the operational error, the protocol and a
 * connection log, and builds its message from them.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class TunnelException : Exception
{
    /// <summary>
    /// The message joins the protocol, the error name and its integer value, and the text:
    /// Protocol.OpenVpn with an error named E of value 3 and text m gives OpenVpn(E:3): m.
    /// </summary>
    public TunnelException(OperationalError error, string message, Protocol protocol, string connectionLog)
        : base($"{protocol}({error}:{(int)error}): {message}")
    {
        this.Error = error;
        this.Protocol = protocol;
        this.ConnectionLog = connectionLog;
    }

    public TunnelException(OperationalError error, string message, Protocol protocol)
        : this(error, message, protocol, string.Empty)
    {
    }

    public TunnelException(OperationalError error, string message, Protocol protocol, string connectionLog, Exception innerException)
        : base($"{protocol}({error}:{(int)error}): {message}", innerException)
    {
        this.Error = error;
        this.Protocol = protocol;
        this.ConnectionLog = connectionLog;
    }

    public OperationalError Error { get; }

    public Protocol Protocol { get; }

    public string ConnectionLog { get; }
}
