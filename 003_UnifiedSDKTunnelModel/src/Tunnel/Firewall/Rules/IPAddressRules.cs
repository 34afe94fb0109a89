/*
 * Pairs an IP address with an optional list of filtering rules. The single-argument constructor
 * leaves FilteringRules null. The two-argument constructor copies the given rules into a new list
 * and keeps null as null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules
{
    internal sealed class IPAddressRules
    {
        public IPAddressRules(IPAddress address)
        {
            Address = address;
        }

        public IPAddressRules(IPAddress address, IEnumerable<FilteringRule>? rules)
        {
            Address = address;
            FilteringRules = rules?.ToList();
        }

        public IPAddress? Address { get; set; }
        public List<FilteringRule>? FilteringRules { get; set; }
    }
}
