/*
 * Per-address record for a route-via-VPN domain: the domains that resolved to the address, the VPN
 * adapter the route uses, and when it was last refreshed. It counts as expired after RouteTtl, or
 * at once while Updated is unset.
 */
using System.Collections.Generic;
using System.Net;
using System;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling.RouteViaVpn
{
    internal sealed class DomainRoute(IPAddress address, NetworkInterfaceIndex vpnAdapterIndex)
    {
        internal HashSet<string> Domains { get; } = [];

        internal IPAddress Address { get; } = address;

        internal NetworkInterfaceIndex VpnAdapterIndex { get; } = vpnAdapterIndex;

        internal DateTime Updated { get; set; }

        internal bool IsExpired
        {
            get => DateTime.UtcNow - Updated > SplitTunnelingRoutingUtility.RouteTtl;
        }
    }
}
