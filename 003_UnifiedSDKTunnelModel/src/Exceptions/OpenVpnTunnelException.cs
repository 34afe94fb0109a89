/*
 * TunnelException fixed to Protocol.OpenVpn that also records a nullable VPN process id.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class OpenVpnTunnelException : TunnelException
{
    public OpenVpnTunnelException(OperationalError error, string message, string connectionLog, int? vpnProcessId)
        : base(error, message, Protocol.OpenVpn, connectionLog)
    {
        this.VpnProcessId = vpnProcessId;
    }

    public OpenVpnTunnelException(OperationalError error, string message, string connectionLog, int? vpnProcessId, Exception innerException)
        : base(error, message, Protocol.OpenVpn, connectionLog, innerException)
    {
        this.VpnProcessId = vpnProcessId;
    }

    /// <summary>
    /// For failures before any connection log exists.
    /// </summary>
    public OpenVpnTunnelException(OperationalError error, string message, int? vpnProcessId, Exception innerException = null)
        : this(error, message, null, vpnProcessId, innerException)
    {
    }

    /// <summary>
    /// Holds whatever id the constructor received, null included. The third constructor passes a
    /// null connection log, whereas TunnelException's own three-argument constructor uses an empty
    /// string.
    /// </summary>
    public int? VpnProcessId { get; }
}
