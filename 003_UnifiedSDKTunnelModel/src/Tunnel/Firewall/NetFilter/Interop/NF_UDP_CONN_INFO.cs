/*
 * Is UDP socket info, 34 packed bytes: process id, family and one 28-byte local address buffer,
 * with no remote side.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_UDP_CONN_INFO
    {
        internal UInt32 processId;
        internal UInt16 ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        internal Byte[] localAddress;
    }
}
