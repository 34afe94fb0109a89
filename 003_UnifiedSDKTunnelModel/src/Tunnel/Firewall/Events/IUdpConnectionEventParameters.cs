/*
 * Adds a remote endpoint and filtering flags to the UDP socket details. Unlike the TCP connection
 * parameters, both of these can be set.
 */
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IUdpConnectionEventParameters : IUdpSocketEventParameters
    {
        IPEndPoint RemoteEndPoint { get; set; }

        FilteringFlags FilteringFlags { get; set; }
    }
}
