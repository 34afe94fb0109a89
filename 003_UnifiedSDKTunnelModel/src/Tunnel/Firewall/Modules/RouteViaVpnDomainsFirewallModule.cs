/*
 * Routes the traffic of a list of domain patterns through the tunnel. While the tunnel is
 * connected, the module is enabled and NetFilter is on, it listens to the context's DNS responses.
 * For each answer address whose name matches a listed pattern, it asks the guard to permit that
 * address on the VPN adapter, adds a static route and records the route under the domain. Routes
 * found expired in that domain are removed on the way. Leaving the connected state, disabling, or
 * dropping a domain in UpdateDomains removes the matching permits and routes. TryAddRoutes and
 * CleanRoutes share resolvedDomainsLock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Common.Networking.Routing;
using UnifiedSDK.Tunnel.Model.Common.SplitTunneling.RouteViaVpn;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// Sends the traffic of the listed domains through the tunnel: an address seen in a DNS answer
    /// for a listed domain gets a static route over the VPN adapter, and the guard lets that
    /// address through the VPN adapter only.
    /// </summary>
    internal sealed class RouteViaVpnDomainsFirewallModule : FirewallModuleBase, IRouteViaVpnDomainsModule
    {
        /// <summary>
        /// Keyed by the upper-cased names given to UpdateDomains; each RoutedDomain keeps its
        /// routes keyed by IP address.
        /// </summary>
        private readonly ConcurrentDictionary<string, RoutedDomain> routedDomains = new();
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Held while permits and routes are added or removed, so the guard and route-service calls
        /// for one batch are not interleaved with another batch.
        /// </summary>
        private readonly object resolvedDomainsLock = new();
        private readonly RouteViaVpnStaticRouteService staticRouteService;
        private readonly UltimateGuard guard;
        private TunnelProvider tunnelProvider;
        /// <summary>
        /// Remembered from Update so that OnEnable can subscribe at once when the module is enabled
        /// while the tunnel is already connected.
        /// </summary>
        private OperationalState lastState;
        private IDnsEvents dnsEvents;

        public RouteViaVpnDomainsFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context, UltimateGuard guard) : base(context)
        {
            this.serviceProvider = serviceProvider;
            this.staticRouteService = serviceProvider.GetRequiredService<RouteViaVpnStaticRouteService>();
            this.guard = guard;
        }

        internal override bool IsNetFilterModule => true;

        /// <summary>
        /// Resolved from the service provider on first use and then cached in the field.
        /// </summary>
        private TunnelProvider TunnelProvider => this.tunnelProvider ??= serviceProvider.GetRequiredService<TunnelProvider>();

        public override void Update(OperationalState state, Firewall firewall)
        {
            this.lastState = state;

            // Subscribing needs all three conditions. Any other case for an enabled module
            // unsubscribes and removes every permit and static route; the RoutesByIPAddresses
            // entries themselves are kept. A disabled module is left alone, since OnDisable has
            // already cleaned up.
            if (state == OperationalState.TunnelConnected && this.IsEnabled && SdkProvider.NetFilterSdkProvider.IsNetFilterEnabled)
            {
                SubscribeDnsEvents();
            }
            else if (this.IsEnabled)
            {
                UnsubscribeDnsEvents();
                CleanRoutes(this.routedDomains.Values.SelectMany(p => p.RoutesByIPAddresses.Values).ToList());
            }
        }

        public void UpdateDomains(IEnumerable<string> domains)
        {
            // Throws before anything changes when NetFilter is disabled.
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();

            // The OS resolver cache is flushed so that cached names produce fresh DNS responses.
            UnsafeNativeMethods.DnsFlushResolverCache();
            // Null and empty names are dropped, and upper-casing makes "example.com" and
            // "EXAMPLE.COM" one key.
            var newDomains = domains.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.ToUpperInvariant()).ToArray();
            var existingDomains = this.routedDomains.Keys.ToArray();

            // A domain no longer listed is removed together with its permits and routes; if
            // another thread removed it first, TryRemove fails and its cleanup is skipped.
            foreach (var removedDomain in existingDomains.Except(newDomains))
            {
                if (this.routedDomains.TryRemove(removedDomain, out var removed))
                {
                    CleanRoutes(removed.RoutesByIPAddresses.Values.ToList());
                }
            }

            // A new domain starts with no routes; routes appear only when a DNS response names a
            // matching domain. Domains in both lists keep their existing routes.
            foreach (var newDomain in newDomains.Except(existingDomains))
            {
                this.routedDomains.TryAdd(newDomain, new RoutedDomain(newDomain));
            }
        }

        protected override void OnEnable()
        {
            if (this.lastState == OperationalState.TunnelConnected)
            {
                SubscribeDnsEvents();
            }
        }

        protected override void OnDisable()
        {
            UnsubscribeDnsEvents();
            CleanRoutes(this.routedDomains.Values.SelectMany(p => p.RoutesByIPAddresses.Values).ToList());
        }

        private void SubscribeDnsEvents()
        {
            if (this.dnsEvents == null)
            {
                this.dnsEvents = this.Context.DnsEvents as IDnsEvents;
                this.dnsEvents.ResponseReceived += DnsEvents_ResponseReceived;
            }
        }

        private void UnsubscribeDnsEvents()
        {
            if (this.dnsEvents != null)
            {
                this.dnsEvents.ResponseReceived -= DnsEvents_ResponseReceived;
                this.dnsEvents = null;
            }
        }

        private void DnsEvents_ResponseReceived(object sender, ValueEventArgs<DnsResponse> e)
        {
            // With no listed domains there is nothing to match, so the response is not examined.
            if (this.routedDomains.IsEmpty || e.Value == null)
            {
                return;
            }

            try
            {
                // Answers without an address are dropped, and the rest are grouped by name without
                // regard to case, so two address answers for one name give one group with two
                // addresses.
                var answers = e.Value.Answers.Where(answer => answer.Address != null)
                    .GroupBy(answer => answer.Domain, answer => answer.Address, StringComparer.OrdinalIgnoreCase);

                foreach (var answer in answers)
                {
                    TryAddRoutes(answer.Key, answer);
                }
            }
            catch (InvalidDataException) { }
        }

        private void TryAddRoutes(string domain, IEnumerable<IPAddress> addresses)
        {
            // Each pattern is tested against the upper-cased name, and the first match in
            // dictionary order wins. When nothing matches, FirstOrDefault returns a default pair
            // whose Value is null, and the check below returns.
            domain = domain.ToUpperInvariant();
            var routedDomain = this.routedDomains.FirstOrDefault(x => Regex.IsMatch(domain, x.Value.RegexPattern)).Value;
            var vpnAdapterIndex = this.TunnelProvider.TunnelNetworkInterface;

            // Without a known VPN adapter index, no route or permit can be created.
            if (routedDomain is null || vpnAdapterIndex == NetworkInterfaceIndex.Unknown)
            {
                return;
            }

            lock (this.resolvedDomainsLock)
            {
                foreach (var address in addresses)
                {
                    // IPv6 addresses are skipped unless IPv6 is enabled in the SDK configuration.
                    if (address.AddressFamily == AddressFamily.InterNetworkV6 && !SdkConfiguration.IPV6ENABLED)
                    {
                        continue;
                    }

                    // GetOrAdd reuses the route of an address already seen, so a repeated answer
                    // refreshes Updated and adds the name instead of creating a second route; the
                    // route keeps the adapter index it was created with.
                    var route = routedDomain.RoutesByIPAddresses.GetOrAdd(address, _ => new DomainRoute(address, vpnAdapterIndex));
                    route.Domains.Add(domain);
                    route.Updated = DateTime.UtcNow;

                    try
                    {
                        // The permit and the static route are requested on every answer, even for
                        // an existing route. A failure is swallowed so the remaining addresses are
                        // still handled.
                        this.guard.PermitRouteViaVpnDomains(new RouteViaVpnDomainRuleParameters(address, route.VpnAdapterIndex));
                        this.staticRouteService.AddRoute(address);
                    }
                    catch { }
                }

                // Only this domain's routes are checked for expiry, and only when a response for
                // this domain arrives.
                var expired = routedDomain.RoutesByIPAddresses.Values.Where(p => p.IsExpired).ToList();
                foreach (var route in expired)
                {
                    routedDomain.RoutesByIPAddresses.TryRemove(route.Address, out _);
                }

                // CleanRoutes takes resolvedDomainsLock again; C# locks are reentrant on the same
                // thread, so this call does not block.
                CleanRoutes(expired);
            }
        }

        private void CleanRoutes(IEnumerable<DomainRoute> removedSet)
        {
            lock (this.resolvedDomainsLock)
            {
                // Each route is cleaned on its own; an exception for one is swallowed and the
                // others are still removed.
                foreach (DomainRoute removed in removedSet)
                {
                    try
                    {
                        this.guard.RemoveRouteViaVpnDomainPermits(new RouteViaVpnDomainRuleParameters(removed.Address, removed.VpnAdapterIndex));
                        this.staticRouteService.DeleteRoute(removed.Address);
                    }
                    catch { }
                }
            }
        }
    }
}
