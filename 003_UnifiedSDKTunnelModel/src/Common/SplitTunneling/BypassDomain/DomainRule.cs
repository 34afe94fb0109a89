/*
 * Holds one bypass domain mask, the anchored regex built from it by SplitTunnelingRoutingUtility,
 * and the rules kept for each address that the domain resolved to.
 */
using System.Collections.Generic;
using System.Net;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling.BypassDomain
{
    internal sealed class DomainRule
    {
        public DomainRule(string domain)
        {
            this.Domain = domain;
            this.RegexPattern = SplitTunnelingRoutingUtility.GetRegexPatternForDomainMask(domain);
        }

        public string Domain { get; }

        public string RegexPattern { get; }

        public Dictionary<IPAddress, AddressRules> RulesByIPAddresses { get; } = [];
    }
}
