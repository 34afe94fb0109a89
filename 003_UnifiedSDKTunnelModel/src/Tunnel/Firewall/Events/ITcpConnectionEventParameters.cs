/*
 * Describes a TCP connection for the connect-request, connected and closed events: owning process,
 * direction, address family and both endpoints, plus the inherited id. FilteringFlags is its only
 * settable member.
 */
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface ITcpConnectionEventParameters : IConnectionIdEventParameters
    {
        int ProcessId { get; }

        FilteringRuleDirection Direction { get; }

        AddressFamily AddressFamily { get; }

        IPEndPoint LocalEndPoint { get; }

        IPEndPoint RemoteEndPoint { get; }

        FilteringFlags FilteringFlags { get; set; }
    }
}
