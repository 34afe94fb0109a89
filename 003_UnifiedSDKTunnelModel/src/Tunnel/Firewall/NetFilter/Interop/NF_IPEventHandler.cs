/*
 * Provides callbacks for raw IP packets in each direction, each with a buffer pointer, a length,
 * and packet options passed by ref.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal interface NF_IPEventHandler
    {
        void ipReceive(IntPtr buf, Int32 len, ref NF_IP_PACKET_OPTIONS ipOptions);
        void ipSend(IntPtr buf, Int32 len, ref NF_IP_PACKET_OPTIONS ipOptions);
    }
}
