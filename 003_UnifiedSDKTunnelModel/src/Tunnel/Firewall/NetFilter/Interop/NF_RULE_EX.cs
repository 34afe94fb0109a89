/*
 * Is an extended filtering rule whose first fields match NF_RULE exactly, 83 bytes in the same
 * order. After them come a 260-character process name, local and remote port ranges, a 28-byte
 * redirect buffer and a proxy process id. With the Unicode charset, processName takes 520 bytes,
 * so the struct is 83+520+4+4+28+4 = 643 bytes with 1-byte packing.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NF_RULE_EX
    {
        internal Int32 protocol;                                            // IPPROTO_TCP[6]/IPPROTO_UDP[17]
        internal UInt32 processId;                                          // Process Id
        internal Byte direction;                                            // NF_D_IN[1]/NF_D_OUT[2]/NF_D_BOTH[3]

        internal UInt16 localPort;                                          // Local port
        internal UInt16 remotePort;                                         // Remote port
        internal UInt16 ip_family;                                          // AF_INET or AF_INET6
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] localIpAddress;                                     // Local IP address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] localIpAddressMask;                                 // Local IP address mask
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] remoteIpAddress;                                    // Remote IP address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Int32)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal Byte[] remoteIpAddressMask;                                // Remote IP address mask

        internal UInt32 filteringFlag;

        /// <summary>
        /// A name longer than 259 characters is truncated so that it fits together with its
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal String processName;

        public NF_PORT_RANGE localPortRange;
        public NF_PORT_RANGE remotePortRange;

        /// <summary>
        /// This buffer uses the 28-byte length rather than the 16-byte length of the IP arrays
        /// above.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] redirectTo;

        public uint localProxyProcessId;
    }

}
