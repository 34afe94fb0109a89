/*
 * Holds the base UDP socket details: owning process, address family, local endpoint and the
 * inherited id. A remote endpoint first appears in the derived connection parameters.
 */
using System.Net;
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IUdpSocketEventParameters : IConnectionIdEventParameters
    {
        int ProcessId { get; }

        AddressFamily AddressFamily { get; }

        IPEndPoint LocalEndPoint { get; }
    }
}
