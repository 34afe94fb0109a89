/*
 * Carries a TCP payload for a connection id, together with a settable PacketAction verdict.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface ITcpDataEventParameters : IConnectionIdEventParameters
    {
        ReadOnlyMemory<byte> Data { get; }

        PacketAction Action { get; set; }
    }
}
