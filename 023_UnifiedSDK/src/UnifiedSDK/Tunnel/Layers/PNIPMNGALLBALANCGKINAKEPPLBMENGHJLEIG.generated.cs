/*
 * Declares value types that mirror native memory layouts for interop. They cover IPv4 and IPv6
 * socket addresses with inline byte arrays, a union that overlays both at offset zero, and two
 * buffers fixed at 8192 bytes.
 */
namespace UnifiedSDK.Tunnel.Layers {
    using System.Runtime.InteropServices;

    internal static partial class IpSecNative {
        internal struct SockAddrIn {
            public ushort Family;

            public ushort Port;

            public IpSecNative.Ipv4Address
                Address;
        }

        internal struct NativeRecord {
            public int Size;

            public IpSecNative.OLNCOKHLGLKKHAIENMFCOEDBCPOHPKAHLEHO
                Data;

            public int Value1;

            public int Value2;

            public int Value3;

            public int Value4;

            public int Value5;
        }

        /// <summary>
        /// Size makes the marshaled struct 8192 bytes whatever its field needs, and CharSet.Unicode
        /// makes its string marshal as UTF-16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8192, CharSet = CharSet.Unicode)]
        [ComVisible(false)]
        internal struct StringBuffer {
            public string Value;
        }

        [StructLayout(LayoutKind.Sequential, Size = 8192, CharSet = CharSet.Unicode)]
        [ComVisible(false)]
        internal struct StructBuffer {
            public IpSecNative.OEKINPCFBADFAIKBKDCELKFLKOJNKEOHJMPO
                Value;
        }

        internal unsafe struct Ipv4Address {
            /// <summary>
            /// The fixed buffer keeps the four bytes inline in the struct instead of referencing an
            /// array, so indexing it needs unsafe code.
            /// </summary>
            public fixed byte Bytes[4];
        }

        internal struct SockAddrIn6 {
            public ushort Family;

            public ushort Port;

            public uint FlowInfo;

            public IpSecNative.Ipv6Address
                Address;

            public uint ScopeId;
        }

        /// <summary>
        /// All three fields start at offset zero, so each is a view of the same memory. Family sits
        /// first in both address views, so it can be read before choosing one.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct SockAddrInet {
            [MarshalAs(UnmanagedType.Struct)]
            [FieldOffset(0)]
            public IpSecNative.SockAddrIn
                Ipv4;

            [MarshalAs(UnmanagedType.Struct)]
            [FieldOffset(0)]
            public IpSecNative.SockAddrIn6 Ipv6;

            [FieldOffset(0)]
            public IpSecNative.MPPKDODCDFGIJIHEHGNHHNPFPCDGOEEKMEOE
                Raw;
        }

        internal unsafe struct Ipv6Address {
            public fixed byte Bytes[16];
        }
    }
}
