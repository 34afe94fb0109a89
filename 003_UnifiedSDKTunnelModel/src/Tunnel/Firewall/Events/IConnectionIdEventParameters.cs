/*
 * Defines the 64-bit connection identifier that the TCP and UDP socket event parameters inherit.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IConnectionIdEventParameters
    {
        UInt64 ConnectionId { get; }
    }
}
