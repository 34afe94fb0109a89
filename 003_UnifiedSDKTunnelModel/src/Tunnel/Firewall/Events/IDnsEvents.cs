/*
 * Publishes each DnsResponse to subscribers through one event, ResponseReceived.
 */
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IDnsEvents
    {
        event ValueEventHandler<DnsResponse> ResponseReceived;
    }
}
