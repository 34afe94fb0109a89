/*
 * Routes the traffic of a chosen set of process names through the VPN tunnel while the tunnel is
 * connected. Update, OnEnable and UpdateProcesses grant per-process permits on the tunnel
 * interface through the shared guard. They then rebuild the module's filtering rules and the
 * binding rules that give each process the tunnel's local IPv4 and, if enabled, IPv6 address.
 * OnDisable withdraws the permits. The last state passed to Update is cached, so process changes
 * and re-enabling can act without a new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal sealed class RouteViaVpnProcessesFirewallModule : FirewallModuleBase, IRouteViaVpnProcessesModule
    {
        #region Fields

        private const string MODULENAME = nameof(RouteViaVpnProcessesFirewallModule);

        private readonly IServiceProvider serviceProvider;
        private readonly List<string> routeViaVpnProcesses;
        /// <summary>
        /// Receives the permit grants and withdrawals, keyed by the process names in
        /// routeViaVpnProcesses.
        /// </summary>
        private readonly UltimateGuard guard;

        /// <summary>
        /// Read by UpdateProcesses, OnEnable and both rule builders; until Update first runs it
        /// holds the enum's default value.
        /// </summary>
        private OperationalState lastState;

        #endregion

        public RouteViaVpnProcessesFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context, UltimateGuard guard) : base(context)
        {
            this.serviceProvider = serviceProvider;
            routeViaVpnProcesses = new List<string>();
            this.guard = guard;
        }

        /// <summary>
        /// Marks this module as relying on NetFilter, which UpdateProcesses also checks before
        /// changing anything.
        /// </summary>
        internal override bool IsNetFilterModule => true;

        #region Methods

        public override void Update(OperationalState state, Firewall firewall)
        {
            lastState = state;

            // In any other state only the state is recorded; existing permits and rules are left
            // as they are.
            if (IsEnabled && state == OperationalState.TunnelConnected)
            {
                NetworkInterfaceIndex tunnelIf = serviceProvider.GetRequiredService<TunnelProvider>().TunnelNetworkInterface;

                // Grants permits for the whole current list on the tunnel interface, passed as its
                // integer index.
                guard.PermitRouteViaVpnProcesses(routeViaVpnProcesses, (int)tunnelIf);
               
                UpdateFilteringRules();
                UpdateBindingRules();
                OnRulesChanged();
            }
        }

        public void UpdateProcesses(IEnumerable<string> processes)
        {
            // Fails before the list or any permit is touched.
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled(null);

            // The query is deferred, so null and empty names are dropped each time processes is
            // enumerated below.
            processes = processes.Where(p => !string.IsNullOrEmpty(p));

            if (IsEnabled && lastState == OperationalState.TunnelConnected)
            {
                NetworkInterfaceIndex tunnelIf = serviceProvider.GetRequiredService<TunnelProvider>().TunnelNetworkInterface;

                // For current {a, b} and new {b, c}, permit is {c} and remove is {a}, so b keeps
                // its permit; Except also drops duplicate names.
                List<string> permit = processes.Except(routeViaVpnProcesses).ToList();
                List<string> remove = routeViaVpnProcesses.Except(processes).ToList();

                // Withdrawals run before new grants.
                guard.RemoveRouteViaVpnProcessPermits(remove);
                guard.PermitRouteViaVpnProcesses(permit, (int)tunnelIf);
            }

            // The list is replaced even when the VPN or the module is off, so the next Update or
            // OnEnable grants permits for the latest selection.
            routeViaVpnProcesses.Clear();
            routeViaVpnProcesses.AddRange(processes);
            UpdateFilteringRules();
            UpdateBindingRules();
            OnRulesChanged();
        }

        protected override void OnEnable()
        {
            if (lastState == OperationalState.TunnelConnected)
            {
                NetworkInterfaceIndex tunnelIf = serviceProvider.GetRequiredService<TunnelProvider>().TunnelNetworkInterface;

                guard.PermitRouteViaVpnProcesses(routeViaVpnProcesses, (int)tunnelIf);

                UpdateFilteringRules();
                UpdateBindingRules();
                OnRulesChanged();
            }
        }

        protected override void OnDisable()
        {
            // Withdraws permits for every listed process whatever the state, but keeps the list so
            // a later OnEnable can grant them again.
            guard.RemoveRouteViaVpnProcessPermits(routeViaVpnProcesses);
            OnRulesChanged();
        }

        private void UpdateFilteringRules()
        {
            // Cleared first so that a disconnected state or an empty list leaves no filtering
            // rules.
            FilteringRules.Clear();

            if (lastState == OperationalState.TunnelConnected && routeViaVpnProcesses.Count > 0)
            {
                // Builds one filtering rule per listed process name.
                FilteringRules.AddRange(routeViaVpnProcesses.Select(processName => Context.CreateFilteringRule(
                        MODULENAME,
                        $"Permit process routeViaVpn for {processName}")
                    .WithProcessName(processName)
                    .WithFilteringFlags(FilteringFlags.Filter)
                    .Build(1000)));
            }
        }

        private void UpdateBindingRules()
        {
            BindingRules.Clear();

            if (lastState == OperationalState.TunnelConnected && routeViaVpnProcesses.Count > 0)
            {
                int tunnelIfIndex = serviceProvider.GetRequiredService<TunnelProvider>().TunnelNetworkInterfaceIndex;
                if (!NetworkInterfaceCatalog.TryGetNetworkInterface((NetworkInterfaceIndex)tunnelIfIndex, out var tunnelInterface))
                {
                    // If the tunnel interface is not in the catalog, no binding rules are built,
                    // but the filtering rules already rebuilt stay in place.
                    return;
                }

                // Unspecified addresses are excluded; only the first IPv4 and the first IPv6
                // address found are used.
                var addr = tunnelInterface.GetIpAddresses().Where(x => !x.IsAny()).Select(x => x.Address).ToArray();

                var routeViaVpnV4Address = addr.FirstOrDefault(x => x.IsIpV4());
                var routeViaVpnV6Address = SdkConfiguration.IPV6ENABLED ? addr.FirstOrDefault(x => x.IsIpV6()) : null;

                // The local iterator is lazy, and AddRange runs it at once. With two processes and
                // both families present this adds four rules: both IPv4 rules first, then both
                // IPv6 rules.
                BindingRules.AddRange(CreateRouteViaVpnBindingRules());
                
                IEnumerable<BindingRule> CreateRouteViaVpnBindingRules()
                {
                    // With no IPv4 address on the tunnel, no IPv4 binding rules are produced, but
                    // IPv6 rules still can be.
                    if (routeViaVpnV4Address != null)
                    {
                        foreach (var processName in routeViaVpnProcesses)
                        {
                            yield return Context.CreateBindingRule(MODULENAME)
                                .WithProcessName(processName)
                                .WithAddressFamily(AddressFamily.InterNetwork)
                                .WithNewLocalIPAddress(routeViaVpnV4Address)
                                .WithFilteringFlags(FilteringFlags.Filter)
                                .Build();
                        }
                    }

                    if (SdkConfiguration.IPV6ENABLED && routeViaVpnV6Address != null)
                    {
                        foreach (var processName in routeViaVpnProcesses)
                        {
                            yield return Context.CreateBindingRule(MODULENAME)
                                .WithProcessName(processName)
                                .WithAddressFamily(AddressFamily.InterNetworkV6)
                                .WithNewLocalIPAddress(routeViaVpnV6Address)
                                .WithFilteringFlags(FilteringFlags.Filter)
                                .Build();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
