/*
 * Publishes three groups of TCP events. The lifecycle events (ConnectRequest, Connected, Closed)
 * carry endpoint details. The data events (Receive, Send) carry the payload and a verdict. The
 * readiness events (CanReceive, CanSend) carry only the connection id.
 */
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface ITcpEvents
    {
        event ValueEventHandler<ITcpConnectionEventParameters> ConnectRequest;
        event ValueEventHandler<ITcpConnectionEventParameters> Connected;
        event ValueEventHandler<ITcpConnectionEventParameters> Closed;

        event ValueEventHandler<ITcpDataEventParameters> Receive;
        event ValueEventHandler<ITcpDataEventParameters> Send;

        event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        event ValueEventHandler<IConnectionIdEventParameters> CanSend;
    }
}
