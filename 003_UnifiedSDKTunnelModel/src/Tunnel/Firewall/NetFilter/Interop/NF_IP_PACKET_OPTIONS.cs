/*
 * Holds per-packet options packed to 1 byte, which gives 2 + 5×4 = 22 bytes, where default
 * alignment would pad after ip_family to reach 24. IIPEventParameters exposes similarly named
 * values as Int32.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_IP_PACKET_OPTIONS
    {
        internal UInt16 ip_family;
        internal UInt32 ipHeaderSize;
        internal UInt32 compartmentId;
        internal UInt32 interfaceIndex;
        internal UInt32 subInterfaceIndex;
        internal UInt32 flags;
    }
}
