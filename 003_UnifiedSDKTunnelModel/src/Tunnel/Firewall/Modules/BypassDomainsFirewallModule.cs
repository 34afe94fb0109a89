/*
 * Lets selected domains bypass the tunnel by watching DNS answers and pinning each resolved
 * address to the primary adapter. When Update sees Connected, it installs inbound UDP rules on the
 * tunnel adapter's addresses for remote port 53, and it enables the module if any domains are
 * stored. The UDP receive handler then parses each DNS response and matches every answered name
 * against the stored domain patterns. For each matched address it adds permit rules on the primary
 * adapter, block rules on the tunnel adapter, a static route and a guard permit. bypassDomains,
 * addedRouteDestinations and resolvedDomainsLock are shared by the DNS handler, domain updates and
 * cleanup. OnEnable subscribes only after Update has recorded Connected.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.BypassDomain;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;

/// <summary>
///     This module extends the firewall with additional rules to make a domain bypass.
/// </summary>
internal sealed class BypassDomainsFirewallModule : FirewallModuleBase, IBypassDomainsModule
{
    #region Fields

    /// <summary>
    /// Passed as the owner name to every filtering rule this module creates.
    /// </summary>
    private const string MODULENAME = nameof(BypassDomainsFirewallModule);

    private readonly IServiceProvider serviceProvider;
    private readonly DnsPacketParser dnsPacketParser;
    /// <summary>
    /// Keyed by the upper-cased domain written by InvalidateDomains; each DomainRule holds its
    /// match pattern and the addresses resolved for it.
    /// </summary>
    private readonly ConcurrentDictionary<string, DomainRule> bypassDomains = new();
    /// <summary>
    /// Guards the per-domain address maps; CleanRoutes takes it again while TryAddBypassRoutes
    /// already holds it, which works because C# lock is re-entrant.
    /// </summary>
    private readonly object resolvedDomainsLock;
    private readonly StaticRouteService staticRouteService;
    private readonly UltimateGuard guard;

    /// <summary>
    /// Addresses that already have a route and guard permit, so AddBypassRoute does not add them
    /// twice.
    /// </summary>
    private readonly IPAddressConcurrentSet
        addedRouteDestinations = new();

    private IUdpEvents? udpEvents;
    private TunnelProvider? tunnelProvider;
    /// <summary>
    /// Written by Update and read by UpdateDomains and OnEnable to decide whether interception may
    /// run.
    /// </summary>
    private OperationalState lastState;
    /// <summary>
    /// Keeps the DNS intercept rules so they can be removed once the state leaves Connected.
    /// </summary>
    private IEnumerable<FilteringRule>? dnsRules;
    private bool isDisposed;

    #endregion

    #region Constructor

    public BypassDomainsFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context,
        UltimateGuard guard)
        : base(context)
    {
        this.serviceProvider = serviceProvider;
        // Resolved at construction, unlike TunnelProvider, which is fetched lazily on first use.
        dnsPacketParser = serviceProvider.GetRequiredService<DnsPacketParser>();
        resolvedDomainsLock = new object();
        staticRouteService = serviceProvider.GetRequiredService<StaticRouteService>();
        this.guard = guard;
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Define if this module is a netfilter module.
    /// </summary>
    internal override bool IsNetfilterModule => true;

    /// <summary>
    ///     Access to the Tunnel Provider
    /// </summary>
    private TunnelProvider TunnelProvider => tunnelProvider ??= serviceProvider.GetRequiredService<TunnelProvider>();

    #endregion

    #region Methods

    public override void Update(OperationalState state, Firewall firewall)
    {
        lastState = state;
        switch (state)
        {
            case OperationalState.Connected:
                // The DNS rules are installed whenever the state is Connected, even with no
                // domains, so later UpdateDomains calls can enable the module without waiting for
                // reconnection.
                FilteringRules.AddRange(dnsRules = EnableDnsIntercept());
                if (bypassDomains.Any()) Enable();
                break;
            default:
                // Any other state removes the DNS rules first, then disables, which drops every
                // per-address rule and route.
                if (dnsRules != null)
                {
                    foreach (var rule in dnsRules) FilteringRules.Remove(rule);
                    dnsRules = null;
                }

                Disable();
                break;
        }
    }

    /// <summary>
    /// Empty or null names are dropped before diffing. The sequence is enumerated more than once
    /// further down, so it must be re-enumerable.
    /// </summary>
    public void UpdateDomains(IEnumerable<string> domains)
    {
        InvalidateDomains(domains
            .Where(p => !string.IsNullOrEmpty(p)));
        // While not connected the domain set is only stored; the next Update(Connected) enables
        // the module if the set is non-empty.
        if (lastState != OperationalState.Connected) return;
        if (bypassDomains.Any() && !IsEnabled) Enable();
        else if (!bypassDomains.Any() && IsEnabled) Disable();
    }

    /// <summary>
    /// Re-adds static routes for bypass addresses whose best interface is no longer the primary
    /// adapter, for example after the routing table changed; does nothing while disabled.
    /// </summary>
    internal void InvalidateRoutes()
    {
        if (IsEnabled)
        {
            var bypassAddresses = bypassDomains.Values.SelectMany(p => p.IpAddresses.Values).ToList();
            var bypassAddressesToInterface =
                RoutingTable.GetBestInterfaceForAddresses(bypassAddresses.Select(p => p.Address));
            foreach (var item in bypassAddressesToInterface)
                if (item.Value != TunnelProvider.PrimaryNetworkInterface)
                    staticRouteService.AddRoute(item.Key);
        }
    }

    #endregion

    #region Base Overrides

    protected override void OnEnable()
    {
        // Subscribes only once and only when connected, so repeated enables do not attach the
        // handler twice.
        if (lastState == OperationalState.Connected && udpEvents == null)
        {
            udpEvents = Context.UdpEvents as IUdpEvents;
            udpEvents!.Receive += UdpEventsOnReceive;
        }
    }

    protected override void OnDisable()
    {
        if (udpEvents != null)
        {
            udpEvents.Receive -= UdpEventsOnReceive;
            udpEvents = null;
        }

        // Only the filter rules and routes are removed; domains and their known addresses stay in
        // bypassDomains with emptied Filters, so TryAddBypassRoutes rebuilds rules for them on the
        // next matching DNS answer.
        foreach (var filteringRule in bypassDomains.Values.SelectMany(p => p.IpAddresses.Values)
                     .SelectMany(p => p.Filters))
            FilteringRules.Remove(filteringRule);
        CleanRoutes(bypassDomains.Values.SelectMany(p => p.IpAddresses.Values));
        OnRulesChanged();
    }

    protected override void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            // Only routes and guard permits are released here; filter rules are left to the base
            // class dispose.
            if (disposing)
            {
                CleanRoutes(bypassDomains.Values.SelectMany(p => p.IpAddresses.Values));
            }

            base.Dispose(disposing);
            isDisposed = true;
        }
    }

    #endregion

    #region Utility

    private void UdpEventsOnReceive(object? sender, ValueEventArgs<IUdpDataEventParameters?> e)
    {
        // Ignores traffic unless domains are configured and the datagram comes from remote port
        // 53.
        if (!bypassDomains.Any() || e.Value == null || e.Value.RemoteEndPoint.Port != 53)
            return;

        try
        {
            var response = dnsPacketParser.ParseResponse(e.Value.Data.Span);

            // Generate grouping by domain name
            foreach (var group in response.Answers.GroupBy(answer => answer.Domain,
                         answer => answer.Address, StringComparer.OrdinalIgnoreCase))
                TryAddBypassRoutes(group.Key, group);
        }
        catch (InvalidDataException)
        {
        }
    }

    private void TryAddBypassRoutes(string domain, IEnumerable<IPAddress> addresses)
    {
        domain = domain.ToUpperInvariant();
        // Takes the first stored pattern that matches the upper-cased name. With several matching
        // patterns, which one wins follows dictionary enumeration order.
        var bypassDomain = bypassDomains.FirstOrDefault(x => Regex.IsMatch(domain, x.Value.RegexPattern)).Value;

        if (bypassDomain == null)
        {
            return;
        }

        // Processing the updated set
        var updated = false;
        lock (resolvedDomainsLock)
        {
            foreach (var address in addresses)
            {
                // IPv6 answers are dropped unless IPv6 is enabled in configuration.
                if (address.AddressFamily == AddressFamily.InterNetworkV6 && !Configuration.IPV6ENABLED)
                {
                    continue;
                }

                // For a known address, the timestamp is refreshed and rules are rebuilt only if
                // Filters is empty, for example after OnDisable or CleanRoutes cleared it.
                if (bypassDomain.IpAddresses.TryGetValue(address, out var addressRule))
                {
                    addressRule.Updated = DateTime.UtcNow;
                    addressRule.Domains.Add(domain);
                    if (!addressRule.Filters.Any())
                    {
                        var rules = CreateRule(address, bypassDomain.Domain);
                        if (rules != null)
                        {
                            foreach (var item in rules)
                            {
                                // Called once per rule, but AddBypassRoute returns early after the
                                // first call for the same address.
                                AddBypassRoute(address);
                                addressRule.Filters.Add(item);
                                FilteringRules.Add(item);
                                updated = true;
                            }
                        }
                        else //If the rules dont exist, invalidate the addressRule.Updated so it will be check later.
                        {
                            // A null result means the tunnel adapter is unknown. The entry keeps
                            // no filters, so the purge below leaves it in place and the next
                            // answer retries it.
                            addressRule.Updated = DateTime.MinValue;
                        }
                    }

                    continue;
                }

                // A new address gets its own AddressRules entry. Its route is added only when
                // CreateRule returns a list, even an empty one.
                bypassDomain.IpAddresses.Add(address, addressRule = new AddressRules(address));
                addressRule.Domains.Add(domain);
                var rule2 = CreateRule(address, bypassDomain.Domain);
                if (rule2 != null)
                {
                    AddBypassRoute(address);
                    foreach (var item in rule2)
                    {
                        addressRule.Filters.Add(item);
                        FilteringRules.Add(item);
                        updated = true;
                    }

                    addressRule.Updated = DateTime.UtcNow;
                }
                else //If the rules dont exist, invalidate the addressRule.Updated so it will be check later.
                {
                    addressRule.Updated = DateTime.MinValue;
                }
            }

            // Only expired entries that still carry filters are purged; entries without filters
            // are kept so they can be retried.
            var removedSet = bypassDomain.IpAddresses.Values.Where(p =>
                p.IsExpired && p.Filters.Any()).ToList();

            foreach (var removed in removedSet)
            {
                foreach (var item in removed.Filters) FilteringRules.Remove(item);
                bypassDomain.IpAddresses.Remove(removed.Address);
                updated = true;
            }

            // Routes are cleaned inside the same lock, which is safe because CleanRoutes re-enters
            // it.
            CleanRoutes(removedSet);

            if (updated) OnRulesChanged();
        }
    }

    /// <summary>
    /// The address is recorded only after both the guard permit and the route succeed. If either
    /// throws, the failure is swallowed and the next call retries both.
    /// </summary>
    private void AddBypassRoute(IPAddress address)
    {
        if (addedRouteDestinations.Contains(address)) return;

        try
        {
            guard.PermitRemoteAddress(address);
            staticRouteService.AddRoute(address);
            addedRouteDestinations.Add(address);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    ///     Create the filtering rules for given address.
    /// </summary>
    /// <param name="address">The remote address</param>
    private IEnumerable<FilteringRule>? CreateRule(IPAddress address, string mask)
    {
        // Returns null, not an empty list, while the tunnel adapter index is unknown; callers
        // treat null as "retry later".
        if (TunnelProvider.TunnelNetworkInterface == NetworkInterfaceIndex.Unknown) return null;

        var result = new List<FilteringRule>();

        // Permit
        {
            var index = TunnelProvider.PrimaryNetworkInterface;
            if (NetworkInterfaceCatalog.TryGetNetworkInterface(index, out var ni))
            {
                var remoteAddresses = ni!
                    .GetIpAddresses().Where(x => !x.IsAny()).Select(x => x.Address)
                    .Where(x => x.AddressFamily == address.AddressFamily).ToArray();
                foreach (var remoteAddress in remoteAddresses)
                    result.Add(Context.CreateFilteringRule(MODULENAME,
                            $"Permit {address} for address {mask} for adapter {index.Index} with address {remoteAddress}")
                        .WithLocalIPAddress(remoteAddress).WithRemoteIPAddress(address)
                        .WithAddressFamily(address.AddressFamily).WithFilteringFlags(FilteringFlags.Allow)
                        .Build(1000));
            }
        }

        // Block
        {
            // Mirrors the permit block on the tunnel adapter with block rules. Permit rules are
            // built with 1000 and block rules with 500.
            var index = TunnelProvider.TunnelNetworkInterface;
            if (NetworkInterfaceCatalog.TryGetNetworkInterface(index, out var ni))
            {
                var remoteAddresses = ni!
                    .GetIpAddresses().Where(x => !x.IsAny()).Select(x => x.Address)
                    .Where(x => x.AddressFamily == address.AddressFamily).ToArray();
                foreach (var remoteAddress in remoteAddresses)
                    result.Add(Context.CreateFilteringRule(MODULENAME,
                            $"Block {address} for adapter {index.Index} with address {remoteAddress}")
                        .WithLocalIPAddress(remoteAddress).WithRemoteIPAddress(address)
                        .WithAddressFamily(address.AddressFamily).WithFilteringFlags(FilteringFlags.Block)
                        .Build(500));
            }
        }

        return result;
    }

    /// <summary>
    ///     Enable Dns packet capture on tunnel interface.
    /// </summary>
    /// <returns>The generated filtering rules</returns>
    private List<FilteringRule> EnableDnsIntercept()
    {
        var result = new List<FilteringRule>();
        // Unlike CreateRule, this covers every address family on the tunnel adapter. It yields an
        // empty list if the adapter is not found.
        if (NetworkInterfaceCatalog.TryGetNetworkInterface(TunnelProvider.TunnelNetworkInterface, out var ni) &&
            ni != null)
        {
            var remoteAddresses = ni
                .GetIpAddresses()
                .Where(x => !x.IsAny())
                .Select(x => x.Address);
            foreach (var remoteAddress in remoteAddresses)
                result.Add(Context.CreateFilteringRule(MODULENAME,
                        $"Tunnel adapter Domain bypass Filter DNS {remoteAddress.AddressFamily}")
                    .WithFilteringFlags(FilteringFlags.Filter).WithProtocol(ProtocolType.Udp)
                    .WithRemotePort(53)
                    .WithDirection(FilteringRuleDirection.In).WithAddressFamily(remoteAddress.AddressFamily)
                    .WithLocalIPAddress(remoteAddress).Build(1000));
        }

        return result;
    }

    private void InvalidateDomains(IEnumerable<string> newDomainsToBypass)
    {
        // Flushes the system DNS cache so bypass domains are resolved again and their answers pass
        // through the intercept.
        UnsafeNativeMethods.DnsFlushResolverCache();
        // Example: stored {A.COM, B.COM} and input ["b.com", "c.com"] remove A.COM and add C.COM.
        newDomainsToBypass = newDomainsToBypass.Select(p => p.ToUpperInvariant());
        var oldBypassDomains = bypassDomains.Keys.ToArray();

        // Removed case
        var removedSet = oldBypassDomains.Except(newDomainsToBypass);
        foreach (var removed in removedSet)
        {
            // Each removed domain has its filters taken out of the module's rule list and its
            // routes released.
            var domainRule = bypassDomains[removed];
            bypassDomains.TryRemove(removed, out _);
            foreach (var filteringRule in domainRule.IpAddresses.Values.SelectMany(p => p.Filters))
                FilteringRules.Remove(filteringRule);
            CleanRoutes(domainRule.IpAddresses.Values);
        }

        // Added Case
        var addedSet = newDomainsToBypass.Except(oldBypassDomains);
        // TryAdd ignores duplicate names in the input.
        foreach (var added in addedSet) bypassDomains.TryAdd(added, new DomainRule(added));

        // After cleaning the rules
        if (removedSet.Any()) OnRulesChanged();
    }

    /// <summary>
    /// Callers remove the filter rules themselves; this releases guard permits and routes and
    /// clears each entry's Filters.
    /// </summary>
    private void CleanRoutes(IEnumerable<AddressRules> removedSet)
    {
        lock (resolvedDomainsLock)
        {
            // Removing routes as well
            foreach (var removed in removedSet)
                try
                {
                    guard.RemoveRemoteAddressPermit(removed.Address);
                    staticRouteService.DeleteRoute(removed.Address);
                    addedRouteDestinations.Remove(removed.Address);
                    removed.Filters.Clear();
                }
                catch
                {
                    // ignored
                }
        }
    }

    #endregion
}
