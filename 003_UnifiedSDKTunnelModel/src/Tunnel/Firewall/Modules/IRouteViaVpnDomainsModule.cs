/*
 * Is a firewall module that receives a domain list through UpdateDomains, kept apart from the
 * bypass domain modules.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IRouteViaVpnDomainsModule : IFirewallModule
    {
        void UpdateDomains(IEnumerable<String> domains);
    }
}
