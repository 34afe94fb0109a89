/*
 * Defines a port span from valueLow to valueHigh, 4 bytes when packed.
 */
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_PORT_RANGE
    {
        public ushort valueLow;
        public ushort valueHigh;
    }
}
