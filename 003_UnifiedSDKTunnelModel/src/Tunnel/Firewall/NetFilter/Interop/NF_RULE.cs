/*
 * Is a native filtering rule in a sequential layout packed to 1 byte: 15 bytes of scalars, four
 * 16-byte address and mask arrays, and a 32-bit flag, 83 bytes in all. This order is the native
 * contract, and NF_RULE_EX repeats it as its prefix.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_RULE
    {
        internal Int32 protocol;                                            // IPPROTO_TCP[6]/IPPROTO_UDP[17]
        internal UInt32 processId;                                          // Process Id
        /// <summary>
        /// Is a single byte that holds an NF_DIRECTION value; that enum is Int32, but its values 1
        /// to 3 fit in a byte.
        /// </summary>
        internal Byte direction;                                            // NF_D_IN[1]/NF_D_OUT[2]/NF_D_BOTH[3]

        internal UInt16 localPort;                                          // Local port
        internal UInt16 remotePort;                                         // Remote port
        internal UInt16 ip_family;                                          // AF_INET or AF_INET6
        /// <summary>
        /// Allocate each array with 16 elements so that it fills its fixed inline slot; an IPv4
        /// address uses only 4 of those bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] localIpAddress;                                     // Local IP address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] localIpAddressMask;                                 // Local IP address mask
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] remoteIpAddress;                                    // Remote IP address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] remoteIpAddressMask;                                // Remote IP address mask

        internal UInt32 filteringFlag;
    }
}
