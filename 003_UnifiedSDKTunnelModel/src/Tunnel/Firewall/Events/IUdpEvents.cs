/*
 * Publishes UDP events: a connect request with a settable remote endpoint, socket creation and
 * closing, payloads in each direction, and readiness by connection id. There is no Connected
 * event, and Created and Closed share IUdpSocketEventParameters.
 */
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IUdpEvents
    {
        event ValueEventHandler<IUdpConnectionEventParameters> ConnectRequest;
        event ValueEventHandler<IUdpSocketEventParameters> Created;
        event ValueEventHandler<IUdpSocketEventParameters> Closed;

        event ValueEventHandler<IUdpDataEventParameters> Receive;
        event ValueEventHandler<IUdpDataEventParameters> Send;

        event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        event ValueEventHandler<IConnectionIdEventParameters> CanSend;
    }
}
