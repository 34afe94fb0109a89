/*
 * Keeps a list of process names that get special treatment while the module is enabled and the
 * last reported state is TunnelConnected. In that case each listed process gets a permit from
 * UltimateGuard, filtering rules, and binding rules that rebind its sockets to addresses of
 * TunnelProvider.PrimaryNetworkInterface. Update records the state and either creates or removes
 * the permits. OnEnable and OnDisable do the same when the module is switched on or off, and
 * UpdateProcesses replaces the list. Every path ends in UpdateRules, which rebuilds both rule
 * lists from scratch and then calls OnRulesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Wfp;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass
{
    internal sealed class ManualBypassProcessesFirewallModule : FirewallModuleBase, IBypassProcessesModule
    {
        private const string MODULENAME = nameof(ManualBypassProcessesFirewallModule);
        private readonly List<string> bypassProcesses;
        private readonly UltimateGuard guard;
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Holds the state passed to the most recent Update. OnEnable and the rule builders read
        /// it, and until Update runs it is the enum's default value.
        /// </summary>
        private UnifiedSDK.Core.Model.Enums.OperationalState lastState;

        public ManualBypassProcessesFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context, UltimateGuard guard) : base(context)
        {
            this.guard = guard;
            this.serviceProvider = serviceProvider;

            bypassProcesses = new List<string>();
        }
        #region Properties

        internal override bool IsNetFilterModule => true;

        #endregion

        #region Methods

        public override void Update(UnifiedSDK.Core.Model.Enums.OperationalState state, Firewall firewall)
        {
            lastState = state;

            // Permits are created only when the module is enabled and the state is TunnelConnected; any
            // other combination removes them.
            if (state == UnifiedSDK.Core.Model.Enums.OperationalState.TunnelConnected && IsEnabled)
            {
                CreatePermitRules();
            }
            else
            {
                RemoveProcessPermits();
            }
        }

        /// <summary>
        /// Here the permits depend only on IsEnabled, not on lastState. The rules rebuilt at the
        /// end still require TunnelConnected.
        /// </summary>
        public void UpdateProcesses(IEnumerable<string> processes)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();

            // Null and empty names are dropped, and duplicates are kept. Where is lazy, so the
            // filtering happens when AddRange enumerates.
            processes = processes.Where(p => !string.IsNullOrEmpty(p));

            if (IsEnabled)
            {
                // The old permits must be removed before Clear, because once the list is cleared
                // those process names are lost.
                foreach (var process in bypassProcesses)
                {
                    guard.RemoveProcessPermit(process);
                }
            }

            bypassProcesses.Clear();
            bypassProcesses.AddRange(processes);

            if (IsEnabled)
            {
                foreach (var process in bypassProcesses)
                {
                    guard.PermitProcess(process);
                }
            }

            UpdateRules();
        }

        protected override void OnEnable()
        {
            // When enabled outside TunnelConnected nothing happens here. The permits are created
            // later, when Update reports TunnelConnected.
            if (lastState == UnifiedSDK.Core.Model.Enums.OperationalState.TunnelConnected)
            {
                CreatePermitRules();
            }
        }

        protected override void OnDisable()
        {
            RemoveProcessPermits();
        }

        private void CreatePermitRules()
        {
            foreach (var process in bypassProcesses)
            {
                guard.PermitProcess(process);
            }

            UpdateRules();
        }

        private void RemoveProcessPermits()
        {
            foreach (var process in bypassProcesses)
            {
                guard.RemoveProcessPermit(process);
            }

            UpdateRules();
        }

        /// <summary>
        /// Both rule lists are rebuilt before OnRulesChanged, so listeners see a consistent pair.
        /// </summary>
        private void UpdateRules()
        {
            UpdateFilteringRules();
            UpdateBindingRules();
            OnRulesChanged();
        }

        private void UpdateFilteringRules()
        {
            FilteringRules.Clear();

            // Example: two processes while TunnelConnected give two filtering rules, one per
            // process name. In any other state the list stays empty.
            if (lastState == UnifiedSDK.Core.Model.Enums.OperationalState.TunnelConnected && bypassProcesses.Count > 0)
            {
                FilteringRules.AddRange(bypassProcesses.Select(processName => {
                    return Context.CreateFilteringRule(MODULENAME, $"Permit process bypass for {processName}")
                        .WithProcessName(processName)
                        .WithFilteringFlags(FilteringFlags.Filter)
                        .Build(1000);
                }
                ));
            }
        }

        private void UpdateBindingRules()
        {
            BindingRules.Clear();

            if (lastState == UnifiedSDK.Core.Model.Enums.OperationalState.TunnelConnected && bypassProcesses.Count > 0)
            {
                // GetRequiredService throws if TunnelProvider is not registered in the service
                // provider.
                var nif = serviceProvider.GetRequiredService<TunnelProvider>().PrimaryNetworkInterface;
                // If the interface cannot be found, BindingRules stays empty even though the
                // filtering rules exist.
                if (NetworkInterfaceCatalog.TryGetNetworkInterface(nif, out NetworkInterface netInf))
                {
                    // Unspecified "any" addresses are excluded. Only the first IPv4 address, and
                    // the first IPv6 address when IPv6 is enabled, are used.
                    var addresses = netInf.GetIpAddresses().Where(x => !x.IsAny()).Select(x => x.Address).ToArray();
                    var bypassV4Address = addresses.FirstOrDefault(x => x.IsIpV4());
                    var bypassV6Address = SdkConfiguration.IPV6ENABLED ? addresses.FirstOrDefault(x => x.IsIpV6()) : null;

                    // AddRange enumerates the local iterator at once, so every binding rule is
                    // built now using the addresses captured above.
                    BindingRules.AddRange(GetBindingRules());
                    IEnumerable<BindingRule> GetBindingRules()
                    {
                        // Without an IPv4 address no IPv4 binding rules are produced.
                        if (bypassV4Address != null)
                        {
                            foreach (var processName in bypassProcesses)
                            {
                                yield return Context.CreateBindingRule(MODULENAME)
                                    .WithProcessName(processName)
                                    .WithAddressFamily(AddressFamily.InterNetwork)
                                    .WithNewLocalIPAddress(bypassV4Address)
                                    .WithFilteringFlags(FilteringFlags.Filter)
                                    .Build();
                            }
                        }

                        // Example: three processes with both an IPv4 and an IPv6 address give six
                        // binding rules, three for each address family.
                        if (SdkConfiguration.IPV6ENABLED && bypassV6Address != null)
                        {
                            foreach (var processName in bypassProcesses)
                            {
                                yield return Context.CreateBindingRule(MODULENAME)
                                    .WithProcessName(processName)
                                    .WithAddressFamily(AddressFamily.InterNetworkV6)
                                    .WithNewLocalIPAddress(bypassV6Address)
                                    .WithFilteringFlags(FilteringFlags.Filter)
                                    .Build();
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
