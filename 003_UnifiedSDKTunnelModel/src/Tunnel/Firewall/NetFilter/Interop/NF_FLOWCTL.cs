/*
 * Defines flow-control records packed to 1 byte. There are inbound and outbound limit pairs,
 * byte-count pairs, a record that ties a 64-bit endpoint id to a 32-bit handle, and a record that
 * pairs a handle with new limits.
 */
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_DATA
    {
        internal ulong                              inLimit;
        internal ulong                              outLimit;
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_STAT
    {
        internal ulong                              inBytes;
        internal ulong                              outBytes;
    }


    /// <summary>
    /// Is 12 bytes: 8 for endpointId plus 4 for fcHandle, with no padding between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_SET_DATA
    {
        internal ulong                              endpointId;
        internal uint                               fcHandle;
    }


    /// <summary>
    /// Embeds NF_FLOWCTL_DATA inline, which gives 4 + 16 = 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_MODIFY_DATA
    {
        internal uint                               fcHandle;
        internal NF_FLOWCTL_DATA                    data;
    }
}
