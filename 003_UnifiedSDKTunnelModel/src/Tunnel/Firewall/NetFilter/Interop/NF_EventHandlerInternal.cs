/*
 * Holds sixteen callback slots in the same order as the methods of NF_EventHandler. They are laid
 * out sequentially with 1-byte packing, so each slot sits at a fixed position for the native
 * reader. Inserting, removing or reordering a field shifts every later slot.
 */
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_EventHandlerInternal
    {
        internal cbd_threadStart threadStart;
        internal cbd_threadEnd threadEnd;

        internal cbd_tcpConnectRequest tcpConnectRequest;
        internal cbd_tcpConnected tcpConnected;
        internal cbd_tcpClosed tcpClosed;

        internal cbd_tcpReceive tcpReceive;
        internal cbd_tcpSend tcpSend;
        internal cbd_tcpCanReceive tcpCanReceive;
        internal cbd_tcpCanSend tcpCanSend;

        internal cbd_udpCreated udpCreated;
        internal cbd_udpConnectRequest udpConnectRequest;
        internal cbd_udpClosed udpClosed;

        internal cbd_udpReceive udpReceive;
        internal cbd_udpSend udpSend;
        internal cbd_udpCanReceive udpCanReceive;
        internal cbd_udpCanSend udpCanSend;
    }
}
