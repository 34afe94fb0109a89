/*
 * Holds one route-via-VPN domain mask, its anchored regex, and its routes keyed by address in a
 * concurrent dictionary, so lookups and updates can run on several threads.
 */
using System.Collections.Concurrent;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling.RouteViaVpn
{
    internal sealed class RoutedDomain
    {
        public RoutedDomain(string domain)
        {
            this.Domain = domain;
            this.RegexPattern = SplitTunnelingRoutingUtility.GetRegexPatternForDomainMask(domain);
        }

        public string Domain { get; }

        public string RegexPattern { get; }

        public ConcurrentDictionary<IPAddress, DomainRoute> RoutesByIPAddresses { get; } = new();
    }
}
