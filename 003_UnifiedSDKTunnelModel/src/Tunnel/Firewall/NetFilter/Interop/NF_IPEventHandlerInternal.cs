/*
 * Holds two callback slots in the order of NF_IPEventHandler, in a packed sequential layout where
 * that order is fixed.
 */
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_IPEventHandlerInternal
    {
        internal cbd_ipReceive ipReceive;
        internal cbd_ipSend ipSend;
    }
}
