/*
 * Is the managed callback contract for native events: thread start and end, then TCP and UDP
 * callbacks keyed by a 64-bit connection id. Only the two connect-request callbacks take their
 * info struct by ref, so only there can changes reach the caller; the other callbacks receive
 * copies. Payloads arrive as a raw pointer with a byte length.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal interface NF_EventHandler
    {
        void threadStart();
        void threadEnd();

        void tcpConnectRequest(UInt64 id, ref NF_TCP_CONN_INFO pConnInfo);
        void tcpConnected(UInt64 id, NF_TCP_CONN_INFO pConnInfo);
        void tcpClosed(UInt64 id, NF_TCP_CONN_INFO pConnInfo);

        void tcpReceive(UInt64 id, IntPtr buf, Int32 len);
        void tcpSend(UInt64 id, IntPtr buf, Int32 len);
        void tcpCanReceive(UInt64 id);
        void tcpCanSend(UInt64 id);

        void udpCreated(UInt64 id, NF_UDP_CONN_INFO pConnInfo);
        void udpConnectRequest(UInt64 id, ref NF_UDP_CONN_REQUEST pConnReq);
        void udpClosed(UInt64 id, NF_UDP_CONN_INFO pConnInfo);

        void udpReceive(UInt64 id, IntPtr remoteAddress, IntPtr buf, Int32 len, IntPtr options, Int32 optionsLen);
        void udpSend(UInt64 id, IntPtr remoteAddress, IntPtr buf, Int32 len, IntPtr options, Int32 optionsLen);
        void udpCanReceive(UInt64 id);
        void udpCanSend(UInt64 id);
    }
}
