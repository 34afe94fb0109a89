/*
 * Is a firewall module that receives a domain list through UpdateDomains; IFirewall exposes two
 * instances of it.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IBypassDomainsModule : IFirewallModule
    {
        void UpdateDomains(IEnumerable<String> domains);
    }
}
