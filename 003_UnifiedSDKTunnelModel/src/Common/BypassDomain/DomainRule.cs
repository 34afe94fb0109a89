/*
 * Pairs a domain pattern with a regex derived from it and its resolved addresses' rules.
 */
using System.Collections.Generic;
using System.Net;


namespace UnifiedSDK.Tunnel.Model.Common.BypassDomain
{
    internal class DomainRule
    {
        public DomainRule(string domain)
        {
            Domain = domain;
            // "*.a.com" becomes ^([A-Z0-9-]+\.|)a\.com$, matching a.com or one label before it.
            RegexPattern = "^" + Domain.Replace("*.", "*").Replace(".", "\\.").Replace("*", "([A-Z0-9-]+\\.|)") + "$";
        }
        public string Domain { get; }
        public string RegexPattern { get; }

        public Dictionary<IPAddress, AddressRules> IpAddresses { get; } = new();
    }
}
