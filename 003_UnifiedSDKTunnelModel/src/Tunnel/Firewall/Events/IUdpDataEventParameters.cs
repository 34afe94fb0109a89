/*
 * Carries a UDP payload with its remote endpoint and a verdict. It exposes no ConnectionId,
 * because it does not derive from IConnectionIdEventParameters.
 */
using System;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IUdpDataEventParameters
    {
        IPEndPoint RemoteEndPoint { get; }

        ReadOnlyMemory<Byte> Data { get; }

        PacketAction Action { get; set; }
    }
}
