/*
 * Holds one On method for each of the seven ITcpEvents events, with the same parameter types.
 * Together they mirror the tcp callbacks of NF_EventHandler.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface ITcpEventsInternal
    {
        void OnConnectRequest(ITcpConnectionEventParameters parameters);
        void OnConnected(ITcpConnectionEventParameters parameters);
        void OnClosed(ITcpConnectionEventParameters parameters);
        void OnReceive(ITcpDataEventParameters parameters);
        void OnSend(ITcpDataEventParameters parameters);
        void OnCanReceive(IConnectionIdEventParameters parameters);
        void OnCanSend(IConnectionIdEventParameters parameters);
    }
}
