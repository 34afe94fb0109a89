/*
 * Maintains Windows Filtering Platform rules for a tunnel. It covers a kill switch that blocks
 * non-loopback traffic except permitted adapters, addresses, ports and processes; DNS and IPv6
 * leak blocks; local-network permit or block rules; and per-address and per-process routing
 * through a VPN adapter. Each request is remembered in a concurrent dictionary whose value is the
 * installed filter bag, or null when the request is known but its filters are not currently in
 * place. Install paths fill null entries and teardown paths reset them to null. Filters go into
 * five virtual sublayers over one WFP session, which is created lazily through the
 * UltimateGuardSubLayer property and rebuilt by ReCreateSession; kill switch and connection
 * changes arrive as events from a BlockFilterPropertiesProvider, and guardLock serializes session
 * creation and the larger install and teardown steps.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;
using UnifiedSDK.Tunnel.Model.WfpInterop;

namespace UnifiedSDK.Tunnel.Model.Wfp
{
    /// <summary>
    /// Filter precedence comes from the byte weights declared below: within a sublayer, matching
    /// filters are evaluated from the highest weight down, so a narrow permit outranks a broad
    /// block. Example: an outbound IPv4 connection on a permitted adapter matches both the adapter
    /// permit at 14 and the block-all at 1, and the permit at 14 is evaluated first.
    /// </summary>
    internal sealed class UltimateGuard : IDisposable
    {
        /// <summary>
        /// Used as the provider and sublayer name, and as the first half of the per-process session
        /// name built in UnsafeCreateSessionAndSubLayers.
        /// </summary>
        private const string GuardName = "UnifiedSDK";

        // references:
        // * https://docs.microsoft.com/en-us/windows/win32/fwp/tuning-performance-with-bfe-filtering
        // * https://docs.microsoft.com/en-us/windows/win32/fwp/using-weights-to-order-filter-evaluation
        // * https://docs.microsoft.com/en-us/windows/win32/fwp/filter-arbitration

        private readonly object guardLock = new();
        /// <summary>
        /// Starts unsignalled and is set at the end of InstallKillswitchFilters. Dispose releases
        /// it.
        /// </summary>
        private readonly ManualResetEvent manualResetEvent = new(false);

        // Lock-free storage
        private readonly ConcurrentDictionary<string, ConcurrentBag<Filter>> processPermits = new();
        /// <summary>
        /// Keyed by adapter index. The value holds the kill switch permits for that adapter, or
        /// null while the kill switch is off or after a session reset. Its keys also tell
        /// CreateLocalNetworkRules which interfaces to skip.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentBag<Filter>> adapterPermits = new();
        /// <summary>
        /// Uses the same adapter indices as adapterPermits but holds port 53 permits that live in
        /// the DNS sublayer. A value stays null until DNS protection installs it.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentBag<Filter>> adapterDnsPermits = new();
        /// <summary>
        /// Keyed by local address, with permits built by the IPAddress overload of
        /// CreatePermitVpnTransportFilters.
        /// </summary>
        private readonly ConcurrentDictionary<IPAddress, ConcurrentBag<Filter>> localAddressPermits = new();
        /// <summary>
        /// Keyed by remote address, with permits built by CreatePermitRemoteAddressFilters.
        /// </summary>
        private readonly ConcurrentDictionary<IPAddress, ConcurrentBag<Filter>> remoteAddressPermits = new();
        /// <summary>
        /// Has two levels: interface index, then the network prefix of one of that interface's
        /// unicast addresses, then that prefix's filters. Unlike the other maps, entries here are
        /// removed outright rather than set to null.
        /// </summary>
        private readonly ConcurrentDictionary<NetworkInterfaceIndex, ConcurrentDictionary<IPNetworkPrefix, ConcurrentBag<Filter>>> localNetworkFilters = new();
        /// <summary>
        /// Keyed by the whole parameter object, which carries the remote address and the VPN
        /// adapter index, so lookups depend on that type's equality.
        /// </summary>
        private readonly ConcurrentDictionary<RouteViaVpnDomainRuleParameters, ConcurrentBag<Filter>> routeViaVpnDomainFilters = new();
        /// <summary>
        /// Keyed by process name exactly as the caller passed it.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentBag<Filter>> routeViaVpnProcessFilters = new();
        /// <summary>
        /// Keyed by the (port, protocol) pair, e.g. (5000, Udp).
        /// </summary>
        private readonly ConcurrentDictionary<(int, ProtocolType), ConcurrentBag<Filter>> transportPermits = new();

        private readonly ILogger<UltimateGuard> logger;
        /// <summary>
        /// Holds the kill switch and was-connected state. Its two change events drive installing
        /// and tearing down the kill switch and session filters.
        /// </summary>
        private readonly BlockFilterPropertiesProvider blockFilterProperties = new();

        /// <summary>
        /// Removes exactly the two handlers the constructor adds. Dispose disposes it first so that
        /// later state changes no longer reach this instance.
        /// </summary>
        private readonly IDisposable blockFilterPropertiesEventsUnsubscriber;

        /// <summary>
        /// Holds the current session and its five virtual sublayers, which
        /// UnsafeCreateSessionAndSubLayers replaces piece by piece. Most code reaches it through
        /// the UltimateGuardSubLayer property, which opens a session on first use.
        /// </summary>
        private UltimateGuardSubLayer ultimateGuardSubLayer;
        /// <summary>
        /// Remembers the last action given to CreateLocalNetworkRules so that ReCreateSession can
        /// replay the same rules in a new session.
        /// </summary>
        private FilterAction localNetworkFilterAction;

        /// <summary>
        /// True once the static kill switch filters (DHCP permits, DNS block, block-all) are in the
        /// current session. InstallKillswitchFilters checks it to avoid adding them twice.
        /// </summary>
        private bool staticFiltersInstalled;
        /// <summary>
        /// True once the DNS sublayer holds the port 53 block and the IPv6 block.
        /// EnableDnsProtection returns early while it is set.
        /// </summary>
        private bool staticDnsFiltersInstalled;
        /// <summary>
        /// Tells ReCreateSession whether local network rules have to be rebuilt in the new session.
        /// </summary>
        private bool localNetworkFiltersInstalled;

        /// <summary>
        /// Passed to each VirtualSubLayer created for a new session. Enable and Disable set it
        /// before they touch any sublayer.
        /// </summary>
        public bool Enabled { get; private set; } = true;

        /// <summary>
        /// Only subscribes the handlers and resolves the sublayer holder. No WFP session is opened
        /// here; that waits for the first use of the UltimateGuardSubLayer property or for
        /// ReCreateSession.
        /// </summary>
        public UltimateGuard(IServiceProvider provider)
        {
            logger = provider.GetRequiredService<ILogger<UltimateGuard>>();

            blockFilterProperties.IsEnabledChanged += HandleEnableKillSwitchChanged;
            blockFilterProperties.WasConnectedChanged += HandleWasConnectedChanged;

            ultimateGuardSubLayer = provider.GetRequiredService<UltimateGuardSubLayer>();
            blockFilterPropertiesEventsUnsubscriber = Disposable.Create(() =>
            {
                blockFilterProperties.IsEnabledChanged -= HandleEnableKillSwitchChanged;
                blockFilterProperties.WasConnectedChanged -= HandleWasConnectedChanged;
            });
        }

        /// <summary>
        /// IPv4 DHCP ports. CreateDhcpPermitFilters permits each of them in both the local and the
        /// remote role.
        /// </summary>
        private const int DhcpServerUdpPort = 67;
        private const int DhcpClientUdpPort = 68;
        /// <summary>
        /// DHCPv6 ports. The DHCP builder pairs them the same way as the IPv4 ones.
        /// </summary>
        private const int DhcpV6ServerUdpPort = 547;
        private const int DhcpV6ClientUdpPort = 546;
        /// <summary>
        /// Matched as the remote port by both the DNS block filters and the per-adapter DNS
        /// permits.
        /// </summary>
        private const int DnsPort = 53;

        // Weights are in range 0..15
        private const byte ApplicationWeight = 15;
        /// <summary>
        /// Ordering used below, highest first: 15 for app, port and private network permits; 14 for
        /// VPN adapter permits; 13 for transport, DNS and DHCP permits; 12 for DNS and app blocks;
        /// 10 for per-address blocks; 9 for local network permits; 1 for block-all. Example: a port
        /// 53 query on a permitted adapter meets permit 13 before block 12.
        /// </summary>
        private const byte VirtualAdapterWeight = 14;
        private const byte TransportSocketsWeight = 13;
        private const byte PermitDnsWeight = 13;
        private const byte BlockLeakWeight = 12;
        private const byte BlockEverythingForRemoteAddressWeight = 10;
        private const byte PrivateNetworksWeight = 15;
        private const byte LocalNetworksWeight = 9;
        private const byte BlockEverythingWeight = 1;

        // Condition sent to wfp to prevent the loopback filtering
        private static readonly Condition NotLoopback = WfpInterop.Field.Flags.NoFlags(ConditionFlag.Loopback);
        /// <summary>
        /// The opposite match. It is used only by the loopback permits in
        /// CreatePermitPrivateNetworksFilters.
        /// </summary>
        private static readonly Condition Loopback = WfpInterop.Field.Flags.HasFlag(ConditionFlag.Loopback);

        /// <summary>
        /// The outbound connect and inbound accept authorization layers for IPv4. Builders emit one
        /// filter per layer in the set.
        /// </summary>
        private static readonly IImmutableSet<Layer> FilterLayersAleV4 = ImmutableHashSet.Create(
            Layer.AleAuthConnectV4,
            Layer.AleAuthRecvAcceptV4
        );

        /// <summary>
        /// The IPv6 counterparts. Builders select them for any address that is not IPv4.
        /// </summary>
        private static readonly IImmutableSet<Layer> FilterLayersAleV6 = ImmutableHashSet.Create(
            Layer.AleAuthConnectV6,
            Layer.AleAuthRecvAcceptV6
        );

        /// <summary>
        /// Contains all four layers, so a builder that loops over this set yields four filters, two
        /// per address family.
        /// </summary>
        private static readonly IImmutableSet<Layer> FilterLayersAleVAny = FilterLayersAleV4.Union(FilterLayersAleV6);
        /// <summary>
        /// Lazily opens a session: when the held sublayer is not initialized, the getter creates
        /// one under guardLock before returning it. Code that uses the field directly, such as
        /// Enable, Disable and ClearSublayers, does not trigger this.
        /// </summary>
        private UltimateGuardSubLayer UltimateGuardSubLayer
        {
            get
            {
                if (!ultimateGuardSubLayer.IsInitialized)
                {
                    UnsafeCreateSessionAndSubLayers();
                }
                return ultimateGuardSubLayer;
            }
            set => ultimateGuardSubLayer = value;
        }

        /// <summary>
        /// Unsubscribes first so that later kill switch changes stop arriving, then disposes the
        /// event and the sublayer holder. All of it runs under guardLock, so it cannot interleave
        /// with session creation or filter installs.
        /// </summary>
        public void Dispose()
        {
            lock (guardLock)
            {
                blockFilterPropertiesEventsUnsubscriber.Dispose();
                manualResetEvent.Dispose();
                ultimateGuardSubLayer.Dispose();
            }
        }

        #region Public methods
        /// <summary>
        /// Sets Enabled before ReCreateSession so that the virtual sublayers of a new session are
        /// created enabled. ReCreateSession rebuilds nothing while the kill switch is on.
        /// </summary>
        internal void Enable()
        {
            Enabled = true;
            ultimateGuardSubLayer.Enable();
            ReCreateSession();
        }

        /// <summary>
        /// Drops the stored filter references through ClearSublayers but keeps the keys of the
        /// permit maps, so that later install and replay paths can fill them again.
        /// </summary>
        internal void Disable()
        {
            Enabled = false;
            ultimateGuardSubLayer.Disable();
            ClearSublayers();
        }

        /// <summary>
        /// Negative indices are ignored. The kill switch permit and the DNS permit are recorded
        /// independently. Each is installed now only if its feature is active, and otherwise stored
        /// as null for InstallKillswitchFilters or EnableDnsProtection to fill. TryAdd leaves an
        /// existing entry for the index as it is.
        /// </summary>
        internal void PermitAdapter(int adapterIndex)
        {
            if (adapterIndex >= 0)
            {
                if (blockFilterProperties.IsKillSwitchEnabled)
                {
                    adapterPermits.TryAdd(adapterIndex, UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitVirtualAdapterFilters(adapterIndex)));
                }
                else
                {
                    adapterPermits.TryAdd(adapterIndex, null);
                }

                // The DNS part depends on staticDnsFiltersInstalled, not on the kill switch state.
                if (staticDnsFiltersInstalled)
                {
                    adapterDnsPermits.TryAdd(adapterIndex, UltimateGuardSubLayer.DnsSubLayer.AddFilters(CreatePermitDnsVirtualAdapterFilters(adapterIndex)));
                }
                else
                {
                    adapterDnsPermits.TryAdd(adapterIndex, null);
                }
            }
        }

        /// <summary>
        /// Handles the DNS permit first, then the kill switch permit. Filters are removed from WFP
        /// only when the matching static flag is set and a bag exists; otherwise the entry is just
        /// dropped.
        /// </summary>
        internal void RemoveAdapterPermit(int adapterIndex)
        {
            if (adapterDnsPermits.TryGetValue(adapterIndex, out var filters))
            {
                if (staticDnsFiltersInstalled && filters is not null)
                {
                    UltimateGuardSubLayer.DnsSubLayer.RemoveFilters(filters);
                }
                adapterDnsPermits.TryRemove(adapterIndex, out _);
            }

            if (adapterPermits.TryGetValue(adapterIndex, out filters))
            {
                if (staticFiltersInstalled && filters is not null)
                {
                    UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(filters);
                }
                adapterPermits.TryRemove(adapterIndex, out _);
            }
        }

        /// <summary>
        /// Does nothing while the kill switch is on. Otherwise it opens a fresh session, which
        /// nulls every stored bag, then adds the core loopback and multicast permits and replays
        /// the DNS protection, local network rules and route-via-VPN domain rules that were active.
        /// Process routing rules, port permits and kill switch permits stay null.
        /// </summary>
        internal void ReCreateSession()
        {
            lock (guardLock)
            {
                if (!blockFilterProperties.IsKillSwitchEnabled)
                {
                    UnsafeCreateSessionAndSubLayers();
                    // Uses the field because the call above has just assigned the new sublayers.
                    ultimateGuardSubLayer.CoreSubLayer.AddFilters(CreatePermitPrivateNetworksFilters());

                    if (staticDnsFiltersInstalled)
                    {
                        // Cleared first because EnableDnsProtection returns early while the flag
                        // is set, and at this point the flag still describes the previous session.
                        staticDnsFiltersInstalled = false;
                        EnableDnsProtection();
                    }
                    if (localNetworkFiltersInstalled)
                    {
                        // The session reset emptied localNetworkFilters, so each prefix is added
                        // afresh with the saved action.
                        CreateLocalNetworkRules(localNetworkFilterAction);
                    }
                    RecreateRouteViaVpnDomainRules();
                }
            }
        }

        internal void PermitRouteViaVpnDomains(RouteViaVpnDomainRuleParameters parameters)
        {
            if (routeViaVpnDomainFilters.TryGetValue(parameters, out var filters) && filters is not null)
            {
                return;
            }

            // Both builders are materialized before AddFilters runs. For an IPv6 address with
            // IPV6ENABLED off, both arrays are empty.
            var blockAllFiltersList = CreateBlockAllForRemoteAddressFilters(parameters.RemoteAddress).ToArray();
            var permitPotentialSplitTunnelFilters = CreatePermitRemoteAddressThroughAdapterFilters(parameters.RemoteAddress, parameters.VpnAdapterIndex).ToArray();
            var allRules = UltimateGuardSubLayer.RouteViaVpnSubLayer.AddFilters(blockAllFiltersList.Concat(permitPotentialSplitTunnelFilters));

            // AddOrUpdate also overwrites a null entry left by a session reset.
            routeViaVpnDomainFilters.AddOrUpdate(parameters, _ => allRules, (_, _) => allRules);
        }

        /// <summary>
        /// Removes the filters only if a bag exists; a null entry from a reset is simply forgotten.
        /// </summary>
        internal void RemoveRouteViaVpnDomainPermits(RouteViaVpnDomainRuleParameters parameters)
        {
            if (routeViaVpnDomainFilters.TryGetValue(parameters, out var filters))
            {
                if (filters is not null)
                {
                    UltimateGuardSubLayer.RouteViaVpnSubLayer.RemoveFilters(filters);
                }
                routeViaVpnDomainFilters.TryRemove(parameters, out _);
            }
        }

        /// <summary>
        /// For each name, adds a weight 12 block on all four layers plus a weight 14 permit limited
        /// to adapterIndex, so the process can connect only through that adapter. Names that
        /// already have a non-null entry are skipped, and each name goes into the app condition
        /// exactly as given.
        /// </summary>
        internal void PermitRouteViaVpnProcesses(IEnumerable<string> processList, int adapterIndex)
        {
            foreach (var processName in processList)
            {
                if (routeViaVpnProcessFilters.TryGetValue(processName, out var filters) && filters is not null)
                {
                    continue;
                }

                var blockAllFiltersList = CreateBlockAppFilters(processName).ToArray();
                // This resolves to the (string, int) overload, which adds the interface condition.
                // PermitProcess uses the (name, path) overload instead.
                var permitPotentialSplitTunnelFilters = CreatePermitAppFilters(processName, adapterIndex).ToArray();
                var allRules = UltimateGuardSubLayer.RouteViaVpnSubLayer.AddFilters(blockAllFiltersList.Concat(permitPotentialSplitTunnelFilters));

                routeViaVpnProcessFilters.AddOrUpdate(processName, _ => allRules, (_, _) => allRules);
            }
        }

        internal void RemoveRouteViaVpnProcessPermits(IEnumerable<string> processList)
        {
            foreach (var processName in processList)
            {
                if (routeViaVpnProcessFilters.TryGetValue(processName, out var filters))
                {
                    if (filters is not null)
                    {
                        UltimateGuardSubLayer.RouteViaVpnSubLayer.RemoveFilters(filters);
                    }
                    routeViaVpnProcessFilters.TryRemove(processName, out _);
                }
            }
        }

        /// <summary>
        /// Keyed by the full path. The file name without extension, e.g. client for
        /// C:\Apps\client.exe, only labels the filters. With the kill switch on, it installs weight
        /// 15 permits on all four layers with no loopback or interface condition; otherwise it
        /// stores null for InstallKillswitchFilters.
        /// </summary>
        internal void PermitProcess(string processPath)
        {
            if (blockFilterProperties.IsKillSwitchEnabled)
            {
                var newFilters = UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitAppFilters(Path.GetFileNameWithoutExtension(processPath), processPath));
                processPermits.TryAdd(processPath, newFilters);
            }
            else
            {
                processPermits.TryAdd(processPath, null);
            }
        }

        /// <summary>
        /// Filters are removed from WFP only while the kill switch is on and a bag exists; the key
        /// is dropped in every case where it was found.
        /// </summary>
        internal void RemoveProcessPermit(string processPath)
        {
            if (processPermits.TryGetValue(processPath, out var filters))
            {
                if (blockFilterProperties.IsKillSwitchEnabled && filters is not null)
                {
                    UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(filters);
                }
                processPermits.TryRemove(processPath, out _);
            }
        }

        /// <summary>
        /// Addresses for which IsReserved returns true are not recorded. Installed permits sit at
        /// weight 13, above the block-all at 1.
        /// </summary>
        internal void PermitRemoteAddress(IPAddress address)
        {
            if (!address.IsReserved())
            {
                if (blockFilterProperties.IsKillSwitchEnabled)
                {
                    remoteAddressPermits.TryAdd(address, UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitRemoteAddressFilters(address)));
                }
                else
                {
                    remoteAddressPermits.TryAdd(address, null);
                }
            }
        }

        /// <summary>
        /// Mirrors RemoveProcessPermit: WFP removal depends on the kill switch state and on a
        /// non-null bag.
        /// </summary>
        internal void RemoveRemoteAddressPermit(IPAddress address)
        {
            if (remoteAddressPermits.TryGetValue(address, out var filters))
            {
                if (blockFilterProperties.IsKillSwitchEnabled && filters is not null)
                {
                    UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(filters);
                }
                remoteAddressPermits.TryRemove(address, out _);
            }
        }

        /// <summary>
        /// Flattens every non-null bag, removes all those filters in one call, then forgets every
        /// address, including those still waiting as null.
        /// </summary>
        internal void ClearPermitRemoteAddresses()
        {
            var permits = remoteAddressPermits.Values.Where(p => p is not null).SelectMany(p => p);
            UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(permits);
            remoteAddressPermits.Clear();
        }

        /// <summary>
        /// Permits traffic whose local address equals the given address, on any port and protocol.
        /// IsReserved addresses are not recorded.
        /// </summary>
        internal void PermitLocalAddress(IPAddress address)
        {
            if (!address.IsReserved())
            {
                if (blockFilterProperties.IsKillSwitchEnabled)
                {
                    localAddressPermits.TryAdd(address, UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitVpnTransportFilters(address)));
                }
                else
                {
                    localAddressPermits.TryAdd(address, null);
                }
            }
        }

        /// <summary>
        /// Same pattern as RemoveRemoteAddressPermit, applied to the local address map.
        /// </summary>
        internal void RemoveLocalAddressPermit(IPAddress address)
        {
            if (localAddressPermits.TryGetValue(address, out var filters))
            {
                if (blockFilterProperties.IsKillSwitchEnabled && filters is not null)
                {
                    UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(filters);
                }
                localAddressPermits.TryRemove(address, out _);
            }
        }

        /// <summary>
        /// Unlike the other permits, this one is installed whether or not the kill switch is on. A
        /// repeated port and protocol pair with installed filters is ignored.
        /// </summary>
        internal void PermitLocalPort(int port, ProtocolType protocol)
        {
            // A null entry, such as one left after a session reset, does not count as existing and
            // gets replaced.
            if (transportPermits.TryGetValue((port, protocol), out var existing) && existing is not null)
            {
                return;
            }

            // The filters match local port and protocol on all four layers at weight 15,
            // regardless of address.
            var newFilters = UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitTransportFilters(port, protocol));
            transportPermits.AddOrUpdate((port, protocol), _ => newFilters, (_, _) => newFilters);
        }

        internal void RemovePortPermit(int port, ProtocolType protocol)
        {
            // TryRemove yields null when the pair is unknown or was nulled by a reset, and then no
            // WFP call is made.
            transportPermits.TryRemove((port, protocol), out var filters);
            if (filters is not null)
            {
                UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(filters);
            }
        }

        /// <summary>
        /// Removes the installed bags one by one, skipping nulls, then empties the map.
        /// </summary>
        internal void ClearPortPermits()
        {
            foreach (var filters in transportPermits.Values)
            {
                if (filters is not null)
                {
                    UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(filters);
                }
            }
            transportPermits.Clear();
        }

        internal void ClearPermitLocalAddresses()
        {
            // Same flattening as ClearPermitRemoteAddresses, applied to local address permits.
            var permits = localAddressPermits.Values.Where(p => p is not null).SelectMany(p => p);
            UltimateGuardSubLayer.KillswitchSubLayer.RemoveFilters(permits);
            localAddressPermits.Clear();
        }

        internal void CreateLocalNetworkRules(FilterAction filterAction)
        {
            // Saved before anything else so that ReCreateSession can replay the same action.
            localNetworkFilterAction = filterAction;

            var networkInterfaces = NetworkInterfaceCatalog.GetAllNetworkInterfaces()
                .Where(p => p.OperationalStatus == OperationalStatus.Up)
                .Where(x => !adapterPermits.ContainsKey((int)x.GetIndex()));

            foreach (var networkInterface in networkInterfaces)
            {
                var index = networkInterface.GetIndex();
                var properties = networkInterface.GetIPProperties();

                foreach (var address in properties.UnicastAddresses)
                {
                    // The prefix length is narrowed to a byte before the network prefix is built.
                    var network = IPNetworkPrefix.Create(address.Address, (byte)address.PrefixLength);
                    if (!network.IsReserved())
                    {
                        var newFilters = UltimateGuardSubLayer.LocalNetworkSubLayer.AddFilters(CreateLocalNetworkFilters(index, network, filterAction));
                        // TryAdd creates the per-interface dictionary once, and later addresses on
                        // the same interface reuse it.
                        localNetworkFilters.TryAdd(index, new ConcurrentDictionary<IPNetworkPrefix, ConcurrentBag<Filter>>());
                        localNetworkFilters.TryGetValue(index, out var filtersBag);
                        filtersBag?.TryAdd(network, newFilters);
                    }
                }
            }
            // Set after the loop even when no interface qualified, so a later ReCreateSession
            // still replays the rules.
            localNetworkFiltersInstalled = true;
        }

        internal void RemoveLocalNetworkRules()
        {
            // Flattens the prefix bags of every interface, skipping nulls, and removes them in one
            // call before forgetting them.
            var filters = localNetworkFilters.Values.SelectMany(p => p.Values).Where(p => p is not null).SelectMany(p => p);
            UltimateGuardSubLayer.LocalNetworkSubLayer.RemoveFilters(filters);
            localNetworkFilters.Clear();
            localNetworkFiltersInstalled = false;
        }

        // Should be enabled even if already enabled
        internal void EnableKillSwitch()
        {
            // Installs nothing itself. HandleEnableKillSwitchChanged installs the filters when
            // blockFilterProperties raises IsEnabledChanged with true.
            blockFilterProperties.IsKillSwitchEnabled = true;
        }

        // For new sessions
        internal void EnableKillSwitchSynch()
        {
            // Uses EnableSilently instead of the property setter, then installs the filters
            // directly on this call.
            blockFilterProperties.EnableSilently();
            InstallKillswitchFilters();
        }

        // Should be disabled even if already disabled
        internal void DisableKillSwitch()
        {
            // Removes nothing itself. HandleEnableKillSwitchChanged tears down when
            // IsEnabledChanged is raised with false.
            blockFilterProperties.IsKillSwitchEnabled = false;
        }

        /// <summary>
        /// Nulls the kill switch permit bags while keeping their keys, clears the kill switch
        /// sublayer and resets the static flag so a later InstallKillswitchFilters starts over. It
        /// ends by setting the property to false.
        /// </summary>
        internal void DisableKillSwitchSynch()
        {
            // For bags with filters we need only clear the bags because all filters
            // will be removed together with session closing.
            foreach (var key in remoteAddressPermits.Keys)
            {
                remoteAddressPermits[key] = null;
            }

            foreach (var key in localAddressPermits.Keys)
            {
                localAddressPermits[key] = null;
            }

            foreach (var key in processPermits.Keys)
            {
                processPermits[key] = null;
            }

            foreach (var key in adapterPermits.Keys)
            {
                adapterPermits[key] = null;
            }

            // No bag holds the static DHCP, DNS block and block-all filters, so this Clear is the
            // only step here that reaches them.
            UltimateGuardSubLayer.KillswitchSubLayer.Clear();
            staticFiltersInstalled = false;

            DisableKillSwitch();
        }

        /// <summary>
        /// First installs weight 13 DNS permits for every adapter entry that is still null, even
        /// when the static blocks already exist. Then, once per session, it adds the port 53 block
        /// at 12 and the IPv6 block at 1. Failures are logged, Win32 ones at debug level, and not
        /// rethrown; the flag then stays false so a later call tries again.
        /// </summary>
        internal void EnableDnsProtection()
        {
            lock (guardLock)
            {
                try
                {
                    foreach (var key in adapterDnsPermits.Keys)
                    {
                        if (adapterDnsPermits[key] is null)
                        {
                            adapterDnsPermits[key] = UltimateGuardSubLayer.DnsSubLayer.AddFilters(CreatePermitDnsVirtualAdapterFilters(key));
                        }
                    }

                    if (staticDnsFiltersInstalled)
                    {
                        return;
                    }

                    // Unlike the DNS permits, this block has no NotLoopback condition, so loopback
                    // traffic to port 53 matches it as well.
                    UltimateGuardSubLayer.DnsSubLayer.AddFilters(CreateBlockDnsFilters());
                    UltimateGuardSubLayer.DnsSubLayer.AddFilters(CreateBlockIPv6Filters());
                    staticDnsFiltersInstalled = true;
                }
                catch (Win32Exception ex)
                {
                    logger.LogDebug(ex, $"[{nameof(EnableDnsProtection)}] failed");
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"[{nameof(EnableDnsProtection)}] failed");
                }
            }
        }

        internal void DisableDnsProtection()
        {
            lock (guardLock)
            {
                // Keeps the keys and only nulls the bags, so EnableDnsProtection reinstalls a
                // permit for each known adapter.
                foreach (var key in adapterDnsPermits.Keys)
                {
                    adapterDnsPermits[key] = null;
                }

                // All static filters should be removed
                UltimateGuardSubLayer.DnsSubLayer.Clear();
                staticDnsFiltersInstalled = false;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Replays every remembered domain rule. This works because the session reset nulled the
        /// bags, which makes PermitRouteViaVpnDomains reinstall each rule instead of skipping it.
        /// </summary>
        private void RecreateRouteViaVpnDomainRules()
        {
            foreach (var key in routeViaVpnDomainFilters.Keys)
            {
                PermitRouteViaVpnDomains(key);
            }
        }

        /// <summary>
        /// Dispatches on the new value: false tears the kill switch down, true installs it.
        /// </summary>
        private void HandleEnableKillSwitchChanged(object sender, ValueEventArgs<bool> args)
        {
            var enableKillswitch = args.Value;
            if (!enableKillswitch)
            {
                DisableKillSwitchSynch();
            }
            else
            {
                EnableKillSwitchSynch();
            }
        }

        /// <summary>
        /// Acts only on a change to not connected; a change to true is ignored.
        /// </summary>
        private void HandleWasConnectedChanged(object sender, ValueEventArgs<bool> args)
        {
            var wasConnected = args.Value;
            if (!wasConnected)
            {
                FinishSession();
            }
        }

        /// <summary>
        /// Builds a complete new session before touching the old one. It checks the BFE service on
        /// Windows, opens a session named after GuardName and the process id, registers a provider
        /// with a fresh key, adds one sublayer and wraps it in five virtual sublayers. Only then
        /// does it drop the stored filter references, dispose any old session and swap in the new
        /// parts. Callers that already hold guardLock can call it because a C# lock is re-entrant
        /// on the same thread.
        /// </summary>
        private void UnsafeCreateSessionAndSubLayers()
        {
            lock (guardLock)
            {
                try
                {
                    // Check that Base Filtration Engine is running before opening a new session with it
                    if (OperatingSystem.IsWindows())
                    using (var controller = new ServiceController("BFE"))
                    {
                        // Any status other than Running, including StartPending, fails before a
                        // session is opened.
                        if (!controller.Status.Equals(ServiceControllerStatus.Running))
                        {
                            throw new WfpSessionException("Cannot create WFP session the Base Filtering Engine (BFE) service is not running.");
                        }
                    }

                    // NOTE: All names should be unique in sub-container across providers
                    var name = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", GuardName, Process.GetCurrentProcess().Id);
                    // Name and description are both the per-process name, e.g. UnifiedSDK:4120 for
                    // process id 4120.
                    var session = new Session
                    {
                        Name = name,
                        Description = name
                    };

                    // Open session
                    session.Open(true);

                    // A new Guid per call means each session registers its own provider rather
                    // than reusing an earlier one.
                    var provider = new WfpProvider
                    {
                        Name = GuardName,
                        Description = GuardName,
                        Key = Guid.NewGuid()
                    };

                    session.RegisterProvider(provider);

                    // Create sub layer
                    var subLayer = new SubLayer
                    {
                        Name = GuardName,
                        Description = GuardName,
                        Key = Guid.NewGuid(),
                        Weight = ushort.MaxValue // maximum weight for the sublayer
                    };

                    provider.AddSubLayer(subLayer);

                    // Create virtual sub layers for core permit, dns permit, killswitch, local network and route via VPN(vpn split tunneling) filters
                    var coreSubLayer = new VirtualSubLayer("Core", session, subLayer, Enabled);
                    // All five are built over the same session and sublayer, and each starts
                    // enabled or disabled according to Enabled.
                    var dnsSubLayer = new VirtualSubLayer("Prevent DNS leaks", session, subLayer, Enabled);
                    var killswitchSubLayer = new VirtualSubLayer("Killswitch", session, subLayer, Enabled);
                    var localNetworkSubLayer = new VirtualSubLayer("Local networks", session, subLayer, Enabled);
                    var routeViaVpnSubLayer = new VirtualSubLayer("Route via VPN", session, subLayer, Enabled);

                    // No filters from previous session are valid
                    ClearSublayers();

                    // Checked because on the first call there is no earlier session to dispose.
                    if (ultimateGuardSubLayer.IsInitialized)
                    {
                        ultimateGuardSubLayer.Session.Dispose();
                    }
                    // The old virtual sublayers are released before the new ones are assigned and
                    // subscribed.
                    ultimateGuardSubLayer.UnsubscribeAndDisposeOldSubLayers();

                    ultimateGuardSubLayer.CoreSubLayer = coreSubLayer;
                    ultimateGuardSubLayer.DnsSubLayer = dnsSubLayer;
                    ultimateGuardSubLayer.KillswitchSubLayer = killswitchSubLayer;
                    ultimateGuardSubLayer.LocalNetworkSubLayer = localNetworkSubLayer;
                    ultimateGuardSubLayer.RouteViaVpnSubLayer = routeViaVpnSubLayer;
                    ultimateGuardSubLayer.Session = session;

                    ultimateGuardSubLayer.SubscribeSubLayers();
                }
                catch (Win32Exception ex)
                {
                    logger.LogError(ex, $"[{nameof(UnsafeCreateSessionAndSubLayers)}] failed");
                    // One specific error code is wrapped in a WfpSessionException with the
                    // original as the inner exception. Every other Win32Exception is rethrown
                    // unchanged, keeping its stack.
                    if (ex.ErrorCode.Equals(0x000006D9))
                    {
                        throw new WfpSessionException("Something goes wrong during the creation of WFP session and sublayers. See the inner exception.", ex);
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and rethrown, so a caller such as the property
                    // getter never receives a half-built sublayer holder.
                    logger.LogError(ex, $"[{nameof(UnsafeCreateSessionAndSubLayers)}] failed");
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs when the connection ends. It nulls every stored bag, empties the local network map
        /// and clears the sublayers, then resets all three flags so the install paths start over.
        /// The session is not disposed here, and localNetworkFilterAction is kept.
        /// </summary>
        private void FinishSession()
        {
            lock (guardLock)
            {
                // NOTE: we do not need to remove filters here, because all filters will be removed together with session closing
                ClearSublayers();

                // No filters while disconnected
                staticFiltersInstalled = false;
                localNetworkFiltersInstalled = false;
                staticDnsFiltersInstalled = false;
            }
        }

        /// <summary>
        /// Returns at once if the static filters are already in place. Otherwise it fills adapter
        /// permits that are null, rebuilds every address and process permit, then adds the DHCP
        /// permits at 13, the DNS block at 12 and the block-all at 1. The permits are added before
        /// the block-all, so the permitted paths already exist when blocking starts.
        /// </summary>
        private void InstallKillswitchFilters()
        {
            lock (guardLock)
            {
                try
                {
                    if (staticFiltersInstalled)
                    {
                        return;
                    }

                    // Install filters for adapters
                    var adapterKeys = adapterPermits.Keys.Where(p => adapterPermits[p] is null);
                    foreach (var key in adapterKeys)
                    {
                        adapterPermits[key] = UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitVirtualAdapterFilters(key));
                    }

                    // Install filters for remote addresses
                    var remoteAddressesKeys = remoteAddressPermits.Keys;
                    // Unlike adapters, every address entry is rebuilt here, not only the null
                    // ones.
                    foreach (var key in remoteAddressesKeys)
                    {
                        remoteAddressPermits[key] = UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitRemoteAddressFilters(key));
                    }

                    // Install filters for local addresses
                    var localAddressKeys = localAddressPermits.Keys;
                    foreach (var key in localAddressKeys)
                    {
                        localAddressPermits[key] = UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitVpnTransportFilters(key));
                    }

                    // Install filters for processes
                    var processKeys = processPermits.Keys;
                    foreach (var key in processKeys)
                    {
                        // Uses the same naming as PermitProcess: the extension-less file name
                        // labels the filters and the full path is matched.
                        processPermits[key] = UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreatePermitAppFilters(Path.GetFileNameWithoutExtension(key), key));
                    }

                    // Install static DHCP filters
                    UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreateDhcpPermitFilters());

                    // Install static DNS filters
                    UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreateBlockDnsFilters());

                    // Install static Block everything
                    UltimateGuardSubLayer.KillswitchSubLayer.AddFilters(CreateBlockAllFilters());

                    // Set only after every step has succeeded, so a failure leaves it false and
                    // the next call runs the installation again.
                    staticFiltersInstalled = true;
                }
                catch (Win32Exception ex)
                {
                    logger.LogDebug(ex, $"[{nameof(InstallKillswitchFilters)}] failed");
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"[{nameof(InstallKillswitchFilters)}] failed");
                }
            }

            // Runs outside the lock. It is reached after an install or a caught failure, but not
            // after the early return taken when the filters are already installed.
            manualResetEvent.Set();
        }

        /// <summary>
        /// Forgets installed filters without removing them one by one. It sets every bag in the
        /// permit maps to null, keeping the keys so replay paths know what was requested, empties
        /// the local network map, then clears the sublayer holder.
        /// </summary>
        private void ClearSublayers()
        {
            foreach (var key in remoteAddressPermits.Keys)
            {
                remoteAddressPermits[key] = null;
            }

            foreach (var key in localAddressPermits.Keys)
            {
                localAddressPermits[key] = null;
            }

            foreach (var key in processPermits.Keys)
            {
                processPermits[key] = null;
            }

            foreach (var key in adapterPermits.Keys)
            {
                adapterPermits[key] = null;
                // adapterDnsPermits is reset through the adapterPermits keys, and the indexer
                // assignment adds the key there if it was missing.
                adapterDnsPermits[key] = null;
            }

            foreach (var key in routeViaVpnDomainFilters.Keys)
            {
                routeViaVpnDomainFilters[key] = null;
            }

            foreach (var key in routeViaVpnProcessFilters.Keys)
            {
                routeViaVpnProcessFilters[key] = null;
            }

            foreach (var key in transportPermits.Keys)
            {
                transportPermits[key] = null;
            }

            localNetworkFilters.Clear();

            // Uses the field rather than the property, so no session is opened just to be cleared.
            ultimateGuardSubLayer.Clear();
        }
        #endregion

        #region Filter builders
        private static IEnumerable<Filter> CreatePermitVpnTransportFilters(SocketInfo socketInfo)
        {
            // SocketInfo deconstructs into a local endpoint and a protocol type.
            var (localAddress, protocolType) = socketInfo;
            var af = localAddress.AddressFamily;
            if (af == AddressFamily.InterNetwork || SdkConfiguration.IPV6ENABLED)
            {
                var layers = af == AddressFamily.InterNetwork ? FilterLayersAleV4 : FilterLayersAleV6;
                var description = af == AddressFamily.InterNetwork ?
                    $"IPv4 allow connection for local address {localAddress.Address}:{localAddress.Port} with protocol type {protocolType}" :
                    $"IPv6 allow connection for local address {localAddress.Address}:{localAddress.Port} with protocol type {protocolType}";

                foreach (var layer in layers)
                {
                    var filterBuilder = FilterBuilder
                        .Create("VPN transport socket", description);
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(TransportSocketsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithProtocolCondition(protocolType)
                        .WithLocalAddressCondition(localAddress.Address)
                        .WithLocalPortCondition(localAddress.Port);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Adds a weight 13 permit for one remote address on the two layers of its family, with the
        /// same IPV6ENABLED gate as the endpoint builder.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitRemoteAddressFilters(IPAddress address)
        {
            var af = address.AddressFamily;
            if (af == AddressFamily.InterNetwork || SdkConfiguration.IPV6ENABLED)
            {
                var layers = af == AddressFamily.InterNetwork ? FilterLayersAleV4 : FilterLayersAleV6;
                var description = af == AddressFamily.InterNetwork ? $"IPv4 allow connection for remote address {address}" : $"IPv6 allow connection for remote address {address}";

                foreach (var layer in layers)
                {
                    var filterBuilder = FilterBuilder
                        .Create("VPN transport socket", description);
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(TransportSocketsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithRemoteAddressCondition(address);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Works like the endpoint overload but matches only the local address, so every port and
        /// protocol on it is permitted.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitVpnTransportFilters(IPAddress address)
        {
            var af = address.AddressFamily;
            if (af == AddressFamily.InterNetwork || SdkConfiguration.IPV6ENABLED)
            {
                var layers = af == AddressFamily.InterNetwork ? FilterLayersAleV4 : FilterLayersAleV6;
                var description = af == AddressFamily.InterNetwork ? $"IPv4 allow connection for local address {address}" : $"IPv6 allow connection for local address {address}";

                foreach (var layer in layers)
                {
                    var filterBuilder = FilterBuilder
                        .Create("VPN transport socket", description);
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(TransportSocketsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithLocalAddressCondition(address);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Has no address family test. The port and protocol conditions go on all four layers at
        /// weight 15, so port 5000 with UDP yields four filters.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitTransportFilters(int port, ProtocolType protocol)
        {
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder
                    .Create("Permit VPN transport port", $"Permit for port {port} and protocol {protocol}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(ApplicationWeight)
                    .WithPolicy(FilterAction.Permit)
                    .WithCondition(NotLoopback)
                    .WithLocalPortCondition(port)
                    .WithProtocolCondition(protocol);
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Yields loopback permits on all four layers, then a permit for each multicast prefix on
        /// the layers of its family, all at weight 15. IPv6 multicast permits are emitted even when
        /// IPV6ENABLED is off, and prefixes of any other family fall through the switch without
        /// output.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitPrivateNetworksFilters()
        {
            // permit loopback
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder
                    .Create("Permit loopback network", $"Loopback network for layer {layer}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(PrivateNetworksWeight)
                    .WithPolicy(FilterAction.Permit)
                    .WithCondition(Loopback);
                yield return filterBuilder.Build();
            }

            // permit multicast
            foreach (var networkPrefix in ReservedNetworks.MulticastNetworks)
            {
                switch (networkPrefix.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        foreach (var layer in FilterLayersAleV4)
                        {
                            var filterBuilder = FilterBuilder
                                .Create("Permit multicast V4 network", $"{networkPrefix.Prefix}/{networkPrefix.PrefixLength} multicast network");
                            filterBuilder
                                .WithLayer(layer)
                                .WithWeight(PrivateNetworksWeight)
                                .WithPolicy(FilterAction.Permit)
                                .WithCondition(NotLoopback)
                                .WithRemoteAddressRangeCondition(networkPrefix.Prefix, networkPrefix.PrefixLength);
                            yield return filterBuilder.Build();
                        }
                        break;

                    case AddressFamily.InterNetworkV6:
                        foreach (var layer in FilterLayersAleV6)
                        {
                            var filterBuilder = FilterBuilder
                                .Create("Permit multicast V6 network", $"{networkPrefix.Prefix}/{networkPrefix.PrefixLength} multicast network");
                            filterBuilder
                                .WithLayer(layer)
                                .WithWeight(PrivateNetworksWeight)
                                .WithPolicy(FilterAction.Permit)
                                .WithCondition(NotLoopback)
                                .WithRemoteAddressRangeCondition(networkPrefix.Prefix, networkPrefix.PrefixLength);
                            yield return filterBuilder.Build();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Permits all non-loopback traffic on one interface index at weight 14, with four filters
        /// in total.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitVirtualAdapterFilters(int adapterIndex)
        {
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder
                    .Create("Virtual Adapter permit", $"Permit for virtual adapter index {adapterIndex}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(VirtualAdapterWeight)
                    .WithPolicy(FilterAction.Permit)
                    .WithCondition(NotLoopback)
                    .WithNetworkInterfaceCondition(adapterIndex);
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Uses weight 13 with interface and remote port 53 conditions, one above the port 53 block
        /// at 12, so DNS through this adapter gets through.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitDnsVirtualAdapterFilters(int adapterIndex)
        {
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder
                    .Create("Virtual Adapter DNS permit", $"Permit DNS for virtual adapter index {adapterIndex}, port {DnsPort}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(PermitDnsWeight)
                    .WithPolicy(FilterAction.Permit)
                    .WithCondition(NotLoopback)
                    .WithNetworkInterfaceCondition(adapterIndex)
                    .WithRemotePortCondition(DnsPort);
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Yields eight weight 13 permits: on each IPv4 layer, local 67 to remote 68 and local 68
        /// to remote 67; on each IPv6 layer, 546 to 547 and 547 to 546. There is no protocol
        /// condition, and the IPv6 ones do not depend on IPV6ENABLED.
        /// </summary>
        private static IEnumerable<Filter> CreateDhcpPermitFilters()
        {
            Layer layer;
            foreach (Layer l in FilterLayersAleV4)
            {
                layer = l;
                {
                    var filterBuilder = FilterBuilder
                        .Create("Allow DHCP", $"Allow DHCP for layer {layer} with local port {DhcpServerUdpPort}, remote port {DhcpClientUdpPort}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(PermitDnsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithLocalPortCondition(DhcpServerUdpPort)
                        .WithRemotePortCondition(DhcpClientUdpPort);
                    yield return filterBuilder.Build();
                }

                {
                    var filterBuilder = FilterBuilder
                        .Create("Allow DHCP", $"Allow DHCP for layer {layer} with local port {DhcpClientUdpPort}, remote port {DhcpServerUdpPort}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(PermitDnsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithLocalPortCondition(DhcpClientUdpPort)
                        .WithRemotePortCondition(DhcpServerUdpPort);

                    yield return filterBuilder.Build();
                }
            }

            foreach (var l in FilterLayersAleV6)
            {
                layer = l;
                {
                    var filterBuilder = FilterBuilder
                        .Create("Allow DHCPv6", $"Allow DHCPv6 for layer {layer} with local port {DhcpV6ClientUdpPort}, remote port {DhcpV6ServerUdpPort}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(PermitDnsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithLocalPortCondition(DhcpV6ClientUdpPort)
                        .WithRemotePortCondition(DhcpV6ServerUdpPort);
                    yield return filterBuilder.Build();
                }

                {
                    var filterBuilder = FilterBuilder
                        .Create("Allow DHCPv6", $"Allow DHCPv6 for layer {layer} with local port {DhcpV6ServerUdpPort}, remote port {DhcpV6ClientUdpPort}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(PermitDnsWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithLocalPortCondition(DhcpV6ServerUdpPort)
                        .WithRemotePortCondition(DhcpV6ClientUdpPort);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// A prefix length of 0 on the any address covers every remote address of that family. No
        /// weight used in this class is below 1, so any matching permit or narrower block ranks
        /// first.
        /// </summary>
        private static IEnumerable<Filter> CreateBlockAllFilters()
        {
            // Block IPv4 (try all block as soon as possible) for connect and accept
            foreach (var layer in FilterLayersAleV4)
            {
                var filterBuilder = FilterBuilder
                    .Create("Block all", $"Block IPv4 for layer {layer}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(BlockEverythingWeight)
                    .WithPolicy(FilterAction.Block)
                    .WithCondition(NotLoopback)
                    .WithRemoteAddressRangeCondition(IPAddress.Any, 0);
                yield return filterBuilder.Build();
            }

            // Block IPv6
            if (SdkConfiguration.IPV6ENABLED)
            {
                foreach (var layer in FilterLayersAleV6)
                {
                    var filterBuilder = FilterBuilder
                        .Create("Block all", $"Block IPv6 for layer {layer}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(BlockEverythingWeight)
                        .WithPolicy(FilterAction.Block)
                        .WithCondition(NotLoopback)
                        .WithRemoteAddressRangeCondition(IPAddress.IPv6Any, 0);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Adds a weight 14 permit for one remote address, limited to the VPN adapter. Both the
        /// filter name and the description carry the address and the index.
        /// </summary>
        private static IEnumerable<Filter> CreatePermitRemoteAddressThroughAdapterFilters(IPAddress address, NetworkInterfaceIndex adapterIndex)
        {
            var af = address.AddressFamily;
            if (af == AddressFamily.InterNetwork || SdkConfiguration.IPV6ENABLED)
            {
                var layers = af == AddressFamily.InterNetwork ? FilterLayersAleV4 : FilterLayersAleV6;
                foreach (var layer in layers)
                {
                    var filterBuilder = FilterBuilder
                        .Create($"RouteViaDomains: Permit {address} for adapter {adapterIndex.Index}", $"RouteViaDomains: Permit {address} for adapter {adapterIndex.Index}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(VirtualAdapterWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithCondition(NotLoopback)
                        .WithNetworkInterfaceCondition((int)adapterIndex)
                        .WithRemoteAddressCondition(address);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Blocks one remote address on all interfaces at weight 10. Unlike the permit builders, it
        /// yields nothing for an address that is neither IPv4 nor IPv6, even when IPV6ENABLED is
        /// on.
        /// </summary>
        private static IEnumerable<Filter> CreateBlockAllForRemoteAddressFilters(IPAddress address)
        {
            var af = address.AddressFamily;
            if (af == AddressFamily.InterNetwork)
            {
                // Block IPv4 for domain address
                foreach (var layer in FilterLayersAleV4)
                {
                    var filterBuilder = FilterBuilder
                        .Create("Block all for remote IPv4 address", $"Block IPv4 for remote address {address}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(BlockEverythingForRemoteAddressWeight)
                        .WithPolicy(FilterAction.Block)
                        .WithCondition(NotLoopback)
                        .WithRemoteAddressCondition(address);
                    yield return filterBuilder.Build();
                }
            }
            else if (af == AddressFamily.InterNetworkV6 && SdkConfiguration.IPV6ENABLED)
            {
                foreach (var layer in FilterLayersAleV6)
                {
                    var filterBuilder = FilterBuilder
                        .Create("Block all for remote IPv6 address", $"Block IPv6 for remote address {address}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(BlockEverythingForRemoteAddressWeight)
                        .WithPolicy(FilterAction.Block)
                        .WithCondition(NotLoopback)
                        .WithRemoteAddressCondition(address);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Blocks remote port 53 on all four layers at weight 12, without checking IPV6ENABLED.
        /// Both the kill switch and DNS protection use it.
        /// </summary>
        private static IEnumerable<Filter> CreateBlockDnsFilters()
        {
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder
                    .Create("Block DNS connections", $"Block DNS connections for layer {layer}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(BlockLeakWeight)
                    .WithPolicy(FilterAction.Block)
                    .WithRemotePortCondition(DnsPort);
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Produces the same filters as the IPv6 half of CreateBlockAllFilters, but DNS protection
        /// installs them, so IPv6 is blocked even while the kill switch is off. It yields nothing
        /// when IPV6ENABLED is off.
        /// </summary>
        private static IEnumerable<Filter> CreateBlockIPv6Filters()
        {
            // Block IPv6
            if (SdkConfiguration.IPV6ENABLED)
            {
                foreach (var layer in FilterLayersAleV6)
                {
                    var filterBuilder = FilterBuilder
                        .Create("Prevent IPv6 leak", $"Block IPv6 for layer {layer}");
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(BlockEverythingWeight)
                        .WithPolicy(FilterAction.Block)
                        .WithCondition(NotLoopback)
                        .WithRemoteAddressRangeCondition(IPAddress.IPv6Any, 0);
                    yield return filterBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Matches the prefix range on one interface. A Permit action gets weight 9, above the
        /// block-all; any other action gets weight 1. Any non-IPv4 network uses the IPv6 layers
        /// with no IPV6ENABLED check.
        /// </summary>
        private static IEnumerable<Filter> CreateLocalNetworkFilters(NetworkInterfaceIndex index, IPNetworkPrefix network, FilterAction filterAction)
        {
            var af = network.AddressFamily;
            var layers = af == AddressFamily.InterNetwork ? FilterLayersAleV4 : FilterLayersAleV6;

            foreach (var layer in layers)
            {
                var filterBuilder = FilterBuilder
                    .Create($"{filterAction} network {network}", $"{filterAction} network {network} with address range [{network.Prefix}:{network.PrefixLength}] for network interface index {index.Index}");
                filterBuilder
                    .WithLayer(layer)
                    .WithWeight(filterAction.Equals(FilterAction.Permit) ? LocalNetworksWeight : BlockEverythingWeight)
                    .WithPolicy(filterAction)
                    .WithCondition(NotLoopback)
                    .WithRemoteAddressRangeCondition(network.Prefix, network.PrefixLength)
                    .WithNetworkInterfaceCondition(index.Index);
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Adds weight 15 app permits on all four layers with no loopback condition. The builder
        /// calls sit in a try because C# forbids yield return inside a try that has a catch. A
        /// layer whose app condition throws is logged and skipped while the other layers still
        /// yield. The iterator is lazy, so all of this runs only when AddFilters enumerates it.
        /// </summary>
        private IEnumerable<Filter> CreatePermitAppFilters(string name, string path)
        {
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder.Create("App " + name, "Permit " + name + " connections, app path: " + path);
                try
                {
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(ApplicationWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithAppCondition(path);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"[{nameof(CreatePermitAppFilters)}] failed for layer '{layer}' and path '{path}'");
                    continue;
                }
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Adds a weight 14 permit limited to the given interface, with the app condition taking
        /// the path as passed. It uses the same try and yield layout as the overload above.
        /// </summary>
        private IEnumerable<Filter> CreatePermitAppFilters(string path, int adapterIndex)
        {
            // GetFileName keeps the extension, e.g. client.exe, and the result is used only for
            // the labels.
            string name = System.IO.Path.GetFileName(path);
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder.Create(
                    "App " + name,
                    $"Permit {name} connections, app path: {path}, network interface index {adapterIndex}");
                try
                {
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(VirtualAdapterWeight)
                        .WithPolicy(FilterAction.Permit)
                        .WithNetworkInterfaceCondition(adapterIndex)
                        .WithAppCondition(path);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"[{nameof(CreatePermitAppFilters)}] failed for layer '{layer}' and path '{path}'");
                    continue;
                }
                yield return filterBuilder.Build();
            }
        }

        /// <summary>
        /// Blocks the app on every interface at weight 12, so only its higher-weight permits, such
        /// as the weight 14 adapter permit, let its traffic through.
        /// </summary>
        private IEnumerable<Filter> CreateBlockAppFilters(string path)
        {
            string name = System.IO.Path.GetFileName(path);
            foreach (var layer in FilterLayersAleVAny)
            {
                var filterBuilder = FilterBuilder.Create("App " + name, "Block " + name + " connections, app path: " + path);
                try
                {
                    filterBuilder
                        .WithLayer(layer)
                        .WithWeight(BlockLeakWeight)
                        .WithPolicy(FilterAction.Block)
                        .WithAppCondition(path);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"[{nameof(CreateBlockAppFilters)}] failed for layer '{layer}' and path '{path}'");
                    continue;
                }
                yield return filterBuilder.Build();
            }
        }
        #endregion
    }
}
