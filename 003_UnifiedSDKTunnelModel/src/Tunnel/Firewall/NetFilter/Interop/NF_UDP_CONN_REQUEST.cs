/*
 * Mirrors a native UDP connection request with packed sequential layout, passed by reference to
 * the cbd_udpConnectRequest callback.
 */
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

/// <summary>
/// Represents a UDP connection request.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct NF_UDP_CONN_REQUEST
{
    internal uint filteringFlag;

    internal uint processId;

    internal ushort ip_family;

    /// <summary>
    /// Marshaled inline as a fixed 28-byte buffer (16 + 12), as is remoteAddress.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 + 12)]
    internal byte[] localAddress;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 + 12)]
    internal byte[] remoteAddress;
}
