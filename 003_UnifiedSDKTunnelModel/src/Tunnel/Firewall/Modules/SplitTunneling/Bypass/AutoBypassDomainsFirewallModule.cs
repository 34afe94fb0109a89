/*
 * Keeps traffic to chosen domain names off the VPN tunnel by watching DNS answers and, for each
 * address a bypass domain resolves to, adding firewall filtering rules, a static route and a guard
 * permit. UpdateDomains supplies the domain set, which is stored upper-cased in bypassDomains;
 * each entry holds per-address AddressRules with their filters. The module is enabled only while
 * the tunnel is connected, NetFilter is enabled, RouteViaVpnEnabled is off and at least one domain
 * is set. Enabling subscribes to DNS responses and re-adds routes for known addresses. Disabling,
 * removing a domain or expiring an address clears filters, and CleanRoutes deletes routes and
 * permits unless another domain still uses that address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Common.Networking.Routing;
using UnifiedSDK.Tunnel.Model.Common.SplitTunneling;
using UnifiedSDK.Tunnel.Model.Common.SplitTunneling.BypassDomain;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass
{
    internal sealed class AutoBypassDomainsFirewallModule : FirewallModuleBase, IBypassDomainsModule
    {
        private const string MODULENAME = "AutoBypassDomainsFirewallModule";

        /// <summary>
        /// Keyed by the upper-cased domain name, as produced in InvalidateDomains; each value
        /// collects the addresses seen in DNS answers for that domain.
        /// </summary>
        private readonly ConcurrentDictionary<string, DomainRule> bypassDomains = new ConcurrentDictionary<string, DomainRule>();
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Guards per-address state and FilteringRules changes. CleanRoutes takes it again while
        /// callers may already hold it, which works because Monitor locks are reentrant.
        /// </summary>
        private readonly object resolvedDomainsLock;

        private readonly BypassStaticRouteService staticRouteService;
        /// <summary>
        /// Records the addresses that already have a route and guard permit, so AddBypassRoute adds
        /// each only once and CleanRoutes can forget them.
        /// </summary>
        private readonly IPAddressConcurrentSet addedRouteDestinations = new IPAddressConcurrentSet();
        private readonly UltimateGuard guard;
        private TunnelProvider tunnelProvider;

        /// <summary>
        /// Remembered so that UpdateDomains and OnEnable can tell whether the tunnel is currently
        /// connected.
        /// </summary>
        private OperationalState lastState;
        private bool isDisposed;

        private IDnsEvents dnsEvents;

        public AutoBypassDomainsFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context, UltimateGuard guard) : base(context)
        {
            this.serviceProvider = serviceProvider;
            resolvedDomainsLock = new object();

            staticRouteService = serviceProvider.GetRequiredService<BypassStaticRouteService>();
            this.guard = guard;
        }

        internal override bool IsNetFilterModule => true;

        /// <summary>
        /// Resolved from the container on first use and cached afterwards.
        /// </summary>
        private TunnelProvider TunnelProvider => tunnelProvider ?? (tunnelProvider = serviceProvider.GetRequiredService<TunnelProvider>());

        public override void Update(OperationalState state, Firewall firewall)   
        {
            lastState = state;

            if (state == OperationalState.TunnelConnected && SdkProvider.NetFilterSdkProvider.IsNetFilterEnabled)
            {
                // Drops cached resolver answers, so later lookups of bypass names are resolved
                // again rather than served from the local cache.
                UnsafeNativeMethods.DnsFlushResolverCache();

                if (!bypassDomains.IsEmpty)
                {
                    Enable();
                }
            }
            else
            {
                // Any other state, or NetFilter being off, turns the module off and removes its
                // rules and routes.
                Disable();
            }
        }

        public void UpdateDomains(IEnumerable<string> domains)
        {
            // Config requires NetFilterSDK to be enabled
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled(null);

            // Empty and null names are dropped before the set is replaced.
            InvalidateDomains(domains.Where(p => !string.IsNullOrEmpty(p)));

            // While disconnected, only the stored domain set changes; Update enables the module
            // later when the tunnel connects.
            if (lastState != OperationalState.TunnelConnected)
            {
                return;
            }

            // Switches the module on when the first domain arrives, or off when the last one is
            // removed; an unchanged enabled state needs no call because InvalidateDomains has
            // already adjusted the rules.
            if (!bypassDomains.IsEmpty && !IsEnabled)
            {
                Enable();

                return;
            }

            if (bypassDomains.IsEmpty && IsEnabled)
            {
                Disable();
            }
        }

        public override void Enable()
        {
            // Also check for packet splitting here, as it may occur after initialisation
            var tunnelProvider = serviceProvider.GetRequiredService<TunnelProvider>();

            // Don't enable the firewall stage if we've turned on packet splitting
            if (tunnelProvider.RouteViaVpnEnabled)
            {
                return;
            }

            base.Enable();
        }

        /// <summary>
        /// Re-adds static routes for every address already recorded, but only for addresses whose
        /// best interface is not the primary adapter. It does not touch the guard or
        /// addedRouteDestinations.
        /// </summary>
        internal void InvalidateRoutes()
        {
            if (IsEnabled)
            {
                List<AddressRules> rulesBypassDomains = bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values).ToList();

                IDictionary<IPAddress, NetworkInterfaceIndex> bestInterfacesForAddresses = RoutingTable
                                                                                            .GetBestInterfaceForAddresses(rulesBypassDomains.Select(p => p.Address));

                foreach (var bypassAdapter in bestInterfacesForAddresses)
                {
                    if (bypassAdapter.Value != TunnelProvider.PrimaryNetworkInterface)
                    {
                        staticRouteService.AddRoute(bypassAdapter.Key);
                    }
                }
            }
        }

        protected override void OnEnable()
        {
            if (lastState != OperationalState.TunnelConnected)
            {
                return;
            }

            // The null check keeps the handler from being subscribed twice when OnEnable runs
            // repeatedly.
            if (dnsEvents == null)
            {
                dnsEvents = Context.DnsEvents as IDnsEvents;
                dnsEvents.ResponseReceived += DnsEvents_ResponseReceived;
            }

            // Restores routes for addresses learned before a previous disable, because OnDisable
            // deletes routes but keeps the address entries.
            InvalidateRoutes();
        }

        protected override void OnDisable()
        {
            if (dnsEvents != null)
            {
                dnsEvents.ResponseReceived -= DnsEvents_ResponseReceived;
                dnsEvents = null;
            }

            // Rules, routes and permits are removed, but the address entries stay, so the emptied
            // filter lists cause rules to be rebuilt on the next answer.
            FilteringRules.Clear();
            // Passing every recorded address also clears its filter list, so later DNS answers
            // take the rebuild path in TryAddBypassRoutes.
            CleanRoutes(bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values));
            OnRulesChanged();
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call a no-op, so routes are not deleted twice.
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Routes and permits are removed only on explicit disposal, not from a
                    // finaliser path.
                    CleanRoutes(bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values));
                }

                base.Dispose(disposing);

                isDisposed = true;
            }
        }

        /// <summary>
        /// Runs for every DNS response while the module is enabled.
        /// </summary>
        private void DnsEvents_ResponseReceived(object sender, ValueEventArgs<DnsResponse> e)
        {
            // When a DNS response is ready, the answers are checked against the bypass domains.
            // For a matching address a Permit rule (weight 1000) is added for the primary adapter
            // and a Block rule (weight 500) for the VPN adapter, together with a static route.
            // Once the rules have been updated, an event is fired to say the rules have changed.
            if (bypassDomains.IsEmpty || e.Value == null)
            {
                return;
            }

            try
            {
                var domains = e.Value.Answers.GroupBy(	answer => 
															answer.Domain, 
														answer => 
															answer.Address, 
														StringComparer.OrdinalIgnoreCase);

                foreach (var domain in domains)
                {
                    TryAddBypassRoutes(domain.Key, domain);
                }
            }
            catch (InvalidDataException)
            {
                // Ignored 
            }
        }

        private void TryAddBypassRoutes(string domain, IEnumerable<IPAddress> addresses)
        {
            // Matching is case insensitive because some domains do not follow the rule, e.g. BBC.

            domain = domain.ToUpperInvariant();

            // Uses the first bypass entry whose pattern matches the upper-cased name; when none
            // matches, the default pair's Value is null.
            var bypassDomain = bypassDomains.FirstOrDefault(x => System.Text.RegularExpressions.Regex.IsMatch(domain, x.Value.RegexPattern)).Value;

            if (bypassDomain == null)
            {
                return;
            }

            var rulesAdded = false;

            lock (resolvedDomainsLock)
            {
                foreach (var address in addresses)
                {
                    // An IPv6 address while IPv6 is disabled ends the whole call, including the
                    // expiry sweep below.
                    if (address.AddressFamily == AddressFamily.InterNetworkV6 && !SdkConfiguration.IPV6ENABLED)
                    {
                        return;
                    }

                    if (bypassDomain.RulesByIPAddresses.TryGetValue(address, out AddressRules addressRules))
                    {
                        // A repeat answer for a known address refreshes its timestamp and records
                        // which name resolved to it.
                        addressRules.Updated = DateTime.UtcNow;
                        addressRules.Domains.Add(domain);

                        // An empty filter list means the filters were cleared earlier by
                        // CleanRoutes or OnDisable while the entry was kept, so the rules are
                        // built again.
                        if (addressRules.Filters.Count == 0)
                        {
                            // previously created a filtering rule that became expired on last check (nothing checks the filters themselves with netfiltersdk), so add again a new rule
                            var filters = CreateRule(address, bypassDomain.Domain);

                            if (filters != null)
                            {
                                foreach (var filteringRule in filters)
                                {
                                    // Runs once per filter, but AddBypassRoute returns early after
                                    // the first call for an address.
                                    AddBypassRoute(address);

                                    addressRules.Filters.Add(filteringRule);
                                    FilteringRules.Add(filteringRule);
                                    rulesAdded = true;
                                }
                            }
                            else
                            {
                                // CreateRule returns null only when the tunnel interface is
                                // unknown; the timestamp is then set to the earliest possible
                                // value.
                                addressRules.Updated = DateTime.MinValue;
                            }
                        }
                    }
                    else
                    {
                        // The entry is created even when no rule can be built, so a later answer
                        // for the same address takes the branch above.
                        bypassDomain.RulesByIPAddresses.Add(address, addressRules = new AddressRules(address));
                        addressRules.Domains.Add(domain);

                        var filters = CreateRule(address, bypassDomain.Domain);

                        if (filters != null)
                        {
                            AddBypassRoute(address);

                            foreach (var filteringRule in filters)
                            {
                                addressRules.Filters.Add(filteringRule);
                                FilteringRules.Add(filteringRule);
                                rulesAdded = true;
                            }

                            // The timestamp is set only after the filters exist. If CreateRule
                            // returned an empty list because neither adapter was found, the entry
                            // keeps a fresh timestamp but has no filters.
                            addressRules.Updated = DateTime.UtcNow;
                        }
                        else
                        {
                            addressRules.Updated = DateTime.MinValue;
                        }
                    }
                }

                // Only expired entries that still hold filters are removed. Entries without
                // filters stay until a later answer rebuilds them.
                var removeSet = bypassDomain.RulesByIPAddresses.Values.Where(p => p.IsExpired && p.Filters.Count > 0).ToList();

                foreach (var remove in removeSet)
                {
                    foreach (var filteringRule in remove.Filters)
                    {
                        FilteringRules.Remove(filteringRule);
                    }

                    bypassDomain.RulesByIPAddresses.Remove(remove.Address);
                    rulesAdded = true;
                }

                // Removes the routes and permits of the dropped entries, unless another domain
                // still holds filters for the same address.
                CleanRoutes(removeSet);

                // Subscribers are notified once per response, and only when rules were added or
                // removed.
                if (rulesAdded)
                {
                    OnRulesChanged();
                }
            }
        }

        private void AddBypassRoute(IPAddress address)
        {
            // An address shared by several domains gets a single route and permit.
            if (addedRouteDestinations.Contains(address))
            {
                return;
            }

            // Fail silently, it's possible something changed about the adapter or the host routing table has
            // changed. We can't control this behaviour
            try
            {
                // The permit is added before the route. addedRouteDestinations is updated only if
                // both calls succeed, so a failed attempt is retried on a later call.
                guard.PermitRemoteAddress(address);
                staticRouteService.AddRoute(address);
                addedRouteDestinations.Add(address);
            }
            catch { }
        }

        /// <summary>
        /// Builds one Permit rule (weight 1000) per primary-adapter address and one Block rule
        /// (weight 500) per tunnel-adapter address, counting only addresses of the target's family
        /// that are not the unspecified address. For example, one IPv4 address on each adapter and
        /// an IPv4 target give two rules.
        /// </summary>
        private ReadOnlyCollection<FilteringRule> CreateRule(IPAddress address, string mask)
        {
            // An unknown tunnel interface gives null rather than an empty list, and callers treat
            // null as failure.
            if (TunnelProvider.TunnelNetworkInterface == NetworkInterfaceIndex.Unknown)
            {
                return null;
            }

            var ret = new List<FilteringRule>();
            var networkInterfaceIndex = TunnelProvider.PrimaryNetworkInterface;

            // An adapter missing from the catalog adds no rules for that side, so the result may
            // hold only Block rules, only Permit rules, or none.
            if (NetworkInterfaceCatalog.TryGetNetworkInterface(networkInterfaceIndex, out NetworkInterface iface))
            {
                var ipAddresses = iface.GetIpAddresses()
                    .Where(x => !x.IsAny())
                    .Select(x => x.Address)
                    .Where(x => x.AddressFamily == address.AddressFamily).ToArray();

                foreach (var ipAddress in ipAddresses)
                {
                    //  Allow traffic to bypass this VPN adapter
                    ret.Add(Context.CreateFilteringRule(MODULENAME, $"Permit {address} for address {mask} for adapter {networkInterfaceIndex.Index} with address {ipAddress}")
                		.WithLocalIPAddress(ipAddress)
            			.WithRemoteIPAddress(address)
						.WithAddressFamily(address.AddressFamily)
            			.WithFilteringFlags(FilteringFlags.Allow)
						.Build(1000));
                }
            }

            networkInterfaceIndex = TunnelProvider.TunnelNetworkInterface;

            if (NetworkInterfaceCatalog.TryGetNetworkInterface(networkInterfaceIndex, out iface))
            {
                var ipAddresses = iface.GetIpAddresses()
                    .Where(x => !x.IsAny())
                    .Select(x => x.Address)
                    .Where(x => x.AddressFamily == address.AddressFamily)
                    .ToArray();

                foreach (var ipAddress in ipAddresses)
                {
                    // Don't allow traffic to leave through the VPN adapter we specify (that way we enforce that the bypass goes through another network adapter)
                    ret.Add(Context.CreateFilteringRule(MODULENAME, $"Block {address} for adapter {networkInterfaceIndex.Index} with address {ipAddress}")
                		.WithLocalIPAddress(ipAddress)
                		.WithRemoteIPAddress(address)
						.WithAddressFamily(address.AddressFamily)
                		.WithFilteringFlags(FilteringFlags.Block)
						.Build(500));
                }
            }

            return ret.AsReadOnly();
        }

        private void InvalidateDomains(IEnumerable<string> newDomainsToBypass)
        {
            UnsafeNativeMethods.DnsFlushResolverCache();
        
            // Upper-casing matches the keys already stored and the names used in
            // TryAddBypassRoutes.
            newDomainsToBypass = newDomainsToBypass.Select(p => p.ToUpperInvariant());

            // The snapshot array keeps the lazy Except queries stable while entries are removed
            // from the dictionary.
            var previousDomainKeys = bypassDomains.Keys.ToArray();
            var removeDomains = previousDomainKeys.Except(newDomainsToBypass);

            lock (resolvedDomainsLock)
            {
                foreach (var removeDomain in removeDomains)
                {
                    var rule = bypassDomains[removeDomain];
                    bypassDomains.TryRemove(removeDomain, out _);

                    // Every filter of every address of the removed domain is withdrawn from the
                    // module's rule list.
                    foreach (var filteringRule in rule.RulesByIPAddresses.Values.SelectMany(p => p.Filters))
                    {
                        FilteringRules.Remove(filteringRule);
                    }

                    // Routes shared with a remaining domain that still has filters for the address
                    // are kept.
                    CleanRoutes(rule.RulesByIPAddresses.Values);
                }
            }

            // Existing domains keep their recorded addresses, and new ones start empty until a DNS
            // answer matches them.
            foreach (var addDomain in newDomainsToBypass.Except(previousDomainKeys))
            {
                bypassDomains.TryAdd(addDomain, new DomainRule(addDomain));
            }

            // Only removals raise the change event, since adding a domain creates no rules until
            // its addresses are seen in DNS answers.
            if (removeDomains.Any())
            {
                OnRulesChanged();
            }
        }

        private void CleanRoutes(IEnumerable<AddressRules> removedSet)
        {
            lock (resolvedDomainsLock)
            {
                // Route entries no longer required
                foreach (var remove in removedSet)
                {
                    // Fail silently, it's possible something changed about the adapter or the host routing table has
                    //changed. We can't control this behaviour
                    try
                    {
                        // A route, permit and tracking entry are withdrawn only when no other
                        // domain holds filters for the same address.
                        if (!IsAddressStillUsed(remove))
                        {
                            guard.RemoveRemoteAddressPermit(remove.Address);
                            staticRouteService.DeleteRoute(remove.Address);

                            addedRouteDestinations.Remove(remove.Address);
                        }
                        // The filter list is cleared even when the route stays, so this entry no
                        // longer counts as using the address.
                        remove.Filters.Clear();
                    }
                    catch {}
                }
            }
        }

        private bool IsAddressStillUsed(AddressRules remove)
        {
            return bypassDomains.Values.Any(d => d.RulesByIPAddresses.TryGetValue(remove.Address, out var other) && other != remove && other.Filters.Count > 0);
        }
    }
}
