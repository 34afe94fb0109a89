/*
 * Keeps a set of domains whose resolved addresses should bypass the tunnel, and reacts to DNS
 * responses while the tunnel is connected and the module is required. For each answered name that
 * matches a stored domain's pattern, it builds allow rules on the primary interface and block
 * rules on the tunnel interface, and adds a guard permit plus a static route for the address.
 * Removing domains, disabling the module or leaving the connected state drops those filters and,
 * where no other domain still holds rules for the address, the permit and route.
 * resolvedDomainsLock serializes changes to per-address rules and routes, and OnRulesChanged
 * announces each change to FilteringRules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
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
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass
{
    internal sealed class ManualBypassDomainsFirewallModule : FirewallModuleBase, IBypassDomainsModule
    {
        /// <summary>
        /// Passed as the rule owner name to every CreateFilteringRule call in CreateRule.
        /// </summary>
        private const string MODULENAME = nameof(ManualBypassDomainsFirewallModule);
        /// <summary>
        /// Keys are the upper-cased domain strings from InvalidateDomains; TryAddBypassRoutes
        /// matches DNS names against each value's RegexPattern, not against the key.
        /// </summary>
        private readonly ConcurrentDictionary<string, DomainRule> bypassDomains = new ConcurrentDictionary<string, DomainRule>();
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// CleanRoutes takes this lock again while callers already hold it; Monitor locks are
        /// reentrant on the same thread, so this does not deadlock.
        /// </summary>
        private readonly object resolvedDomainsLock;
        private readonly BypassStaticRouteService staticRouteService;
        /// <summary>
        /// Addresses whose permit and route were added by AddBypassRoute; it prevents adding them
        /// twice and is emptied per address in CleanRoutes.
        /// </summary>
        private readonly IPAddressConcurrentSet addedRouteDestinations = new IPAddressConcurrentSet();
        private readonly UltimateGuard guard;
        private TunnelProvider tunnelProvider;
        /// <summary>
        /// Remembered so that OnEnable can subscribe at once if the tunnel is already connected.
        /// </summary>
        private OperationalState lastState;
        private bool isDisposed;
        private IDnsEvents dnsEvents;

        public ManualBypassDomainsFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context, UltimateGuard guard) : base(context)
        {
            this.serviceProvider = serviceProvider;
            this.resolvedDomainsLock = new object();
            this.staticRouteService = serviceProvider.GetRequiredService<BypassStaticRouteService>();
            this.guard = guard;
        }

        internal override bool IsNetFilterModule => true;

        internal bool IsRequired { get; private set; }

        /// <summary>
        /// Resolved from the service provider on first use and cached afterwards.
        /// </summary>
        private TunnelProvider TunnelProvider => this.tunnelProvider ??= serviceProvider.GetRequiredService<TunnelProvider>();

        /// <summary>
        /// Subscribes and refreshes routes only when connected, required and NetFilter is enabled;
        /// any other state, while the module is enabled, tears down filters and routes but keeps
        /// the domain list.
        /// </summary>
        public override void Update(OperationalState state, Firewall firewall)
        {
            this.lastState = state;

            if (state == OperationalState.TunnelConnected && this.IsRequired && SdkProvider.NetFilterSdkProvider.IsNetFilterEnabled)
            {
                SubscribeUdpEvents();
                this.InvalidateRoutes();
            }
            else if (this.IsEnabled)
            {
                UnsubscribeUdpEvents();
                // CleanRoutes empties each entry's Filters but keeps the entries, so a later
                // answer for the same address takes the Filters.Count == 0 branch in
                // TryAddBypassRoutes and rebuilds its rules.
                CleanRoutes(this.bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values));
                this.FilteringRules.Clear();
                OnRulesChanged();
            }
        }

        public void UpdateDomains(IEnumerable<string> domains)
        {
            // The NetFilter check runs before any change to the domain set.
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            this.InvalidateDomains(domains.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// Adds a static route for each known address whose best interface is not the primary one;
        /// this goes straight to staticRouteService, so no guard permit is added and
        /// addedRouteDestinations is not updated.
        /// </summary>
        internal void InvalidateRoutes()
        {
            if (this.IsEnabled)
            {
                var addressRules = bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values).ToList();
                var addressInterface = RoutingTable.GetBestInterfaceForAddresses(addressRules.Select(p => p.Address));

                foreach (KeyValuePair<IPAddress, NetworkInterfaceIndex> kvp in addressInterface)
                {
                    if (kvp.Value != this.TunnelProvider.PrimaryNetworkInterface)
                    {
                        this.staticRouteService.AddRoute(kvp.Key);
                    }
                }
            }
        }

        protected override void OnEnable()
        {
            this.IsRequired = true;

            // If not yet connected, Update subscribes later when the connected state arrives.
            if (this.lastState == OperationalState.TunnelConnected)
            {
                SubscribeUdpEvents();
            }
        }

        protected override void OnDisable()
        {
            this.IsRequired = false;
            UnsubscribeUdpEvents();
            CleanRoutes(this.bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values));
            this.FilteringRules.Clear();
            OnRulesChanged();
        }

        /// <summary>
        /// Routes are cleaned only on explicit disposal; isDisposed makes repeated calls do
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    CleanRoutes(this.bypassDomains.Values.SelectMany(p => p.RulesByIPAddresses.Values));
                }

                base.Dispose(disposing);
                isDisposed = true;
            }
        }

        private void SubscribeUdpEvents()
        {
            // A non-null dnsEvents marks an active subscription, so repeated calls subscribe only
            // once.
            if (this.dnsEvents == null)
            {
                this.dnsEvents = this.Context.DnsEvents as IDnsEvents;
                this.dnsEvents.ResponseReceived += DnsEvents_ResponseReceived;
            }

        }

        private void UnsubscribeUdpEvents()
        {
            if (this.dnsEvents != null)
            {
                this.dnsEvents.ResponseReceived -= DnsEvents_ResponseReceived;
                this.dnsEvents = null;
            }
        }

        private void DnsEvents_ResponseReceived(object sender, ValueEventArgs<DnsResponse> e)
        {
            // With no domains configured, responses are ignored without parsing.
            if (this.bypassDomains.IsEmpty || e.Value == null)
            {
                return;
            }

            try
            {
                // Grouping case-insensitively by name gives one TryAddBypassRoutes call per name
                // with all its addresses.
                var answers = e.Value.Answers.GroupBy(answer => answer.Domain, answer => answer.Address, StringComparer.OrdinalIgnoreCase);

                foreach (var answer in answers)
                {
                    TryAddBypassRoutes(answer.Key, answer);
                }
            }
            catch (InvalidDataException) { }
        }

        /// <summary>
        /// Upper-cases the name and uses the first stored domain whose pattern matches it, in
        /// dictionary enumeration order; names matching no pattern are ignored.
        /// </summary>
        private void TryAddBypassRoutes(string domain, IEnumerable<IPAddress> addresses)
        {
            domain = domain.ToUpperInvariant();
            var domains = this.bypassDomains.FirstOrDefault(x => Regex.IsMatch(domain, x.Value.RegexPattern)).Value;

            if (domains is null)
            {
                return;
            }

            var changed = false;

            lock (this.resolvedDomainsLock)
            {
                foreach (var address in addresses)
                {
                    // This returns from the whole method, not only past this address, so later
                    // addresses, the expiry sweep and OnRulesChanged are all skipped for this
                    // response.
                    if (address.AddressFamily == AddressFamily.InterNetworkV6 && !SdkConfiguration.IPV6ENABLED)
                    {
                        return;
                    }

                    // A known address gets a fresh timestamp and the name recorded; rules are
                    // rebuilt only when its filters were cleared earlier.
                    if (domains.RulesByIPAddresses.TryGetValue(address, out var addressRules))
                    {
                        addressRules.Updated = DateTime.UtcNow;
                        addressRules.Domains.Add(domain);

                        if (addressRules.Filters.Count == 0)
                        {
                            var filteringRules = CreateRule(address, domains.Domain);

                            if (filteringRules != null)
                            {
                                foreach (var filteringRule in filteringRules)
                                {
                                    // Called once per rule, but repeats return early through
                                    // addedRouteDestinations.
                                    AddBypassRoute(address);
                                    addressRules.Filters.Add(filteringRule);
                                    this.FilteringRules.Add(filteringRule);
                                    changed = true;
                                }
                            }
                            else
                            {
                                // CreateRule returns null while the tunnel interface is unknown;
                                // the entry keeps no filters and is stamped with the earliest
                                // time.
                                addressRules.Updated = DateTime.MinValue;
                            }
                        }
                    }
                    else
                    {
                        // The entry is stored before rules are built, so the address stays
                        // recorded even when CreateRule returns null.
                        domains.RulesByIPAddresses.Add(address, addressRules = new AddressRules(address));
                        addressRules.Domains.Add(domain);
                        var filteringRules = CreateRule(address, domains.Domain);

                        if (filteringRules != null)
                        {
                            // An empty rule list, when neither interface is found, still adds the
                            // route and stamps the entry, but with no filters.
                            AddBypassRoute(address);

                            foreach (var filteringRule in filteringRules)
                            {
                                addressRules.Filters.Add(filteringRule);
                                this.FilteringRules.Add(filteringRule);
                                changed = true;
                            }

                            addressRules.Updated = DateTime.UtcNow;
                        }
                        else
                        {
                            addressRules.Updated = DateTime.MinValue;
                        }
                    }
                }

                // Only expired entries that still hold filters are swept; their filters leave
                // FilteringRules, the entries leave this domain, and CleanRoutes handles permits
                // and routes.
                var removedSet = domains.RulesByIPAddresses.Values.Where(p => p.IsExpired && p.Filters.Count > 0).ToList();

                foreach (AddressRules removed in removedSet)
                {
                    foreach (FilteringRule filteringRule in removed.Filters)
                    {
                        this.FilteringRules.Remove(filteringRule);
                    }

                    domains.RulesByIPAddresses.Remove(removed.Address);
                    changed = true;
                }

                CleanRoutes(removedSet);

                if (changed)
                {
                    OnRulesChanged();
                }
            }
        }

        /// <summary>
        /// Adds the guard permit, then the route, then records the address; any exception is
        /// swallowed before recording, so a later call tries again.
        /// </summary>
        private void AddBypassRoute(IPAddress address)
        {
            if (this.addedRouteDestinations.Contains(address))
            {
                return;
            }

            try
            {
                this.guard.PermitRemoteAddress(address);
                this.staticRouteService.AddRoute(address);
                this.addedRouteDestinations.Add(address);
            }
            catch { }
        }

        /// <summary>
        /// Returns null while the tunnel interface is unknown; mask appears only in the rule
        /// descriptions.
        /// </summary>
        private ReadOnlyCollection<FilteringRule> CreateRule(IPAddress address, string mask)
        {
            if (this.TunnelProvider.TunnelNetworkInterface == NetworkInterfaceIndex.Unknown)
            {
                return null;
            }

            List<FilteringRule> filteringRules = new List<FilteringRule>();
            NetworkInterfaceIndex networkInterface = this.TunnelProvider.PrimaryNetworkInterface;

            if (NetworkInterfaceCatalog.TryGetNetworkInterface(networkInterface, out NetworkInterface connectedNetworkInterface))
            {
                // One Allow rule at weight 1000 per non-any local address of the same family on
                // the primary interface.
                IPAddress[] allowedHosts = connectedNetworkInterface.GetIpAddresses().Where(x => !x.IsAny()).Select(x => x.Address).Where(x => x.AddressFamily == address.AddressFamily).ToArray();

                foreach (IPAddress hostAddress in allowedHosts)
                {
                    filteringRules.Add(Context.CreateFilteringRule(MODULENAME, $"Permit {address} for address {mask} for adapter {networkInterface.Index} with address {hostAddress}")
                        .WithLocalIPAddress(hostAddress)
                        .WithRemoteIPAddress(address)
                        .WithAddressFamily(address.AddressFamily)
                        .WithFilteringFlags(FilteringFlags.Allow)
                        .Build(weight: 1000));
                }
            }

            // One Block rule at weight 500 per matching local address on the tunnel interface; for
            // example, one IPv4 address on each interface gives two rules for an IPv4 destination.
            networkInterface = TunnelProvider.TunnelNetworkInterface;

            if (NetworkInterfaceCatalog.TryGetNetworkInterface(networkInterface, out connectedNetworkInterface))
            {
                IPAddress[] allowedHosts = connectedNetworkInterface.GetIpAddresses().Where(x => !x.IsAny()).Select(x => x.Address).Where(x => x.AddressFamily == address.AddressFamily).ToArray();

                foreach (IPAddress hostAddress in allowedHosts)
                {
                    filteringRules.Add(Context.CreateFilteringRule(MODULENAME, $"Block {address} for adapter {networkInterface.Index} with address {hostAddress}")
                        .WithLocalIPAddress(hostAddress)
                        .WithRemoteIPAddress(address)
                        .WithAddressFamily(address.AddressFamily)
                        .WithFilteringFlags(FilteringFlags.Block)
                        .Build(weight: 500));
                }
            }

            return filteringRules.AsReadOnly();
        }

        private void InvalidateDomains(IEnumerable<string> newDomainsToBypass)
        {
            // Flushes the system DNS resolver cache before the domain set changes.
            UnsafeNativeMethods.DnsFlushResolverCache();
            newDomainsToBypass = newDomainsToBypass.Select(p => p.ToUpperInvariant());
            var existingDomainsCopy = this.bypassDomains.Keys.ToArray();
            // Except is deferred and re-evaluated against the snapshot at each enumeration.
            // Example: existing {A, B} and new {B, C} give removed {A} and added {C}.
            var removedDomains = existingDomainsCopy.Except(newDomainsToBypass);

            lock (this.resolvedDomainsLock)
            {
                foreach (var removeDomain in removedDomains)
                {
                    // Keys come from the snapshot taken above.
                    var removedRule = this.bypassDomains[removeDomain];
                    this.bypassDomains.TryRemove(removeDomain, out _);

                    // Filters are removed from FilteringRules before CleanRoutes clears each
                    // entry's own filter list.
                    foreach (var rule in removedRule.RulesByIPAddresses.Values.SelectMany(p => p.Filters))
                    {
                        this.FilteringRules.Remove(rule);
                    }

                    this.CleanRoutes(removedRule.RulesByIPAddresses.Values);
                }
            }

            // New domains are added outside the lock and start with no resolved addresses.
            foreach (var newDomain in newDomainsToBypass.Except(existingDomainsCopy))
            {
                this.bypassDomains.TryAdd(newDomain, new DomainRule(newDomain));
            }

            // Only removals raise OnRulesChanged; added domains have no rules until a DNS answer
            // arrives.
            if (removedDomains.Any())
            {
                OnRulesChanged();
            }

        }

        private void CleanRoutes(IEnumerable<AddressRules> removedSet)
        {
            // Each address is cleaned in its own try block, so one failure does not stop cleanup
            // of the rest. The guard permit, the route and the set entry are removed in that
            // order, unless another domain still has rules for the address.
            lock (this.resolvedDomainsLock)
            {
                foreach (AddressRules removed in removedSet)
                {
                    try
                    {
                        if (!IsAddressStillUsed(removed))
                        {
                            this.guard.RemoveRemoteAddressPermit(removed.Address);
                            this.staticRouteService.DeleteRoute(removed.Address);
                            this.addedRouteDestinations.Remove(removed.Address);
                        }

                        // Filters are cleared even when the address stays in use, since the caller
                        // has already removed them from FilteringRules.
                        removed.Filters.Clear();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// True when another domain holds a different entry for the same address that still has
        /// filters. Example: A and B both resolve to X; removing A's entry keeps X's route for B.
        /// </summary>
        private bool IsAddressStillUsed(AddressRules removed)
        {
            return this.bypassDomains.Values.Any(d => d.RulesByIPAddresses.TryGetValue(removed.Address, out var other) && other != removed && other.Filters.Count > 0);
        }
    }
}
