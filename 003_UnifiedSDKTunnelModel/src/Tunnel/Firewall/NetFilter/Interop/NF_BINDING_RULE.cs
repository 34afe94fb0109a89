/*
 * Is a native binding rule in a sequential layout with 1-byte packing. Field order and sizes are
 * the contract with the native side, so reordering or resizing a field shifts every field after
 * it. The total is 4+4+520+2+2+16+16+16+2+8 = 590 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NF_BINDING_RULE
    {
        internal Int32 protocol;                                            // IPPROTO_TCP[6]/IPPROTO_UDP[17]
        internal UInt32 processId;                                          // Process Id
        /// <summary>
        /// ByValTStr with the Unicode charset places 260 UTF-16 characters (520 bytes) inline. A
        /// longer name is truncated so that it fits together with its terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal String processName;

        internal UInt16 localPort;                                          // Local port
        internal UInt16 ip_family;                                          // AF_INET or AF_INET6
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] localIpAddress;                                     // Local IP address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] localIpAddressMask;                                 // Local IP address mask

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] newLocalIpAddress;

        internal UInt16 newLocalPort;

        /// <summary>
        /// This flag is 64-bit here but 32-bit in NF_RULE, while NF_FILTERING_FLAG is an Int32
        /// enum, so a cast is needed when assigning it.
        /// </summary>
        internal UInt64 filteringFlag;                                      // PASS or BLOCK packets & extras
    }
}
