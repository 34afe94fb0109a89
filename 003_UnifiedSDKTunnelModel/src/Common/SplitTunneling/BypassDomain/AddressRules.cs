/*
 * Per-address record of bypass domains and firewall filters. IsExpired turns true once more than
 * RouteTtl has passed since Updated, so an Updated that was never set counts as expired.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling.BypassDomain
{
    internal sealed class AddressRules(IPAddress address)
    {
        internal HashSet<string> Domains { get; } = [];

        internal HashSet<FilteringRule> Filters { get; } = [];

        internal IPAddress Address { get; } = address;

        internal DateTime Updated { get; set; }

        internal bool IsExpired
        {
            get => DateTime.UtcNow - Updated > SplitTunnelingRoutingUtility.RouteTtl;
        }
    }
}
