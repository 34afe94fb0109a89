/*
 * Is TCP connection info in a layout packed to 1 byte, 67 bytes in total: 4+4+1+2 bytes of scalars
 * followed by two 28-byte address buffers. The direction byte holds an NF_DIRECTION value.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_TCP_CONN_INFO
    {
        internal UInt32 filteringFlag;
        internal UInt32 processId;
        internal Byte direction;
        internal UInt16 ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        internal Byte[] localAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        internal Byte[] remoteAddress;
    }
}
