/*
 * Pairs one On method with each IUdpEvents event, and also declares its own Receive event. Of the
 * internal event interfaces that IFirewallModuleContext hands to modules, it is the only one that
 * lets a holder subscribe to received payloads.
 */
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IUdpEventsInternal
    {
        event ValueEventHandler<IUdpDataEventParameters> Receive;

        void OnConnectRequest(IUdpConnectionEventParameters parameters);
        void OnCreated(IUdpSocketEventParameters parameters);
        void OnClosed(IUdpSocketEventParameters parameters);
        void OnReceive(IUdpDataEventParameters parameters);
        void OnSend(IUdpDataEventParameters parameters);
        void OnCanReceive(IConnectionIdEventParameters parameters);
        void OnCanSend(IConnectionIdEventParameters parameters);
    }
}
