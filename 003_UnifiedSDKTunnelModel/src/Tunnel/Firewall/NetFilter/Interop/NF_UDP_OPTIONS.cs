/*
 * Mirrors a native UDP options record with byte-packed sequential layout, marshaling only a
 * one-byte inline options buffer after its length field.
 */
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

/// <summary>
/// Represents UDP options.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct NF_UDP_OPTIONS
{
    internal uint flags;

    internal int optionsLength;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    internal byte[] options;
}
