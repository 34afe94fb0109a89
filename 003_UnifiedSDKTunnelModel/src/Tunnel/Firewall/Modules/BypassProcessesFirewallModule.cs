/*
 * Firewall module that exempts a list of process paths: while the tunnel is Connected and the list
 * is non-empty, each path is permitted through UltimateGuard. It also publishes one filtering rule
 * per process, plus binding rules that set each process's new local address to the primary
 * interface's first IPv4 address and, when IPV6ENABLED, its first IPv6 address. Update reacts to
 * operational state changes. UpdateProcesses replaces the list, moves guard permits from the old
 * paths to the new ones, rebuilds both rule sets and notifies listeners. lastState remembers the
 * latest state so that a list change can enable or disable the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Wfp;
using UnifiedSDK.Tunnel.Model.Tunnel.TunnelOperations;
using UnifiedSDK.Tunnel.Model.Wfp;


// ReSharper disable AssignNullToNotNullAttribute

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    #pragma warning disable S1450 // Disable Rider Warning: Fields used in iteration are reported as warning

    internal sealed class BypassProcessesFirewallModule : FirewallModuleBase, IBypassProcessesModule
    {
        private const string MODULENAME = nameof(BypassProcessesFirewallModule);

        /// <summary>
        /// Process paths in the given order; UpdateProcesses filters out null and empty entries
        /// before they land here.
        /// </summary>
        private readonly List<string> bypassProcesses;
        private readonly UltimateGuard guard;
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Set only by Update; UpdateProcesses reads it to decide whether a new list should switch
        /// the module on or off.
        /// </summary>
        private OperationalState lastState;

        public BypassProcessesFirewallModule(
            IServiceProvider serviceProvider,
            IFirewallModuleContext context,
            UltimateGuard guard) : base(context)
        {
            this.guard = guard;
            this.serviceProvider = serviceProvider;
            bypassProcesses = new List<string>();
        }

        internal override bool IsNetfilterModule => true;

        /// <summary>
        /// When Connected, enables only if there are processes, so an empty list leaves the enabled
        /// state untouched; any other state disables.
        /// </summary>
        public override void Update(OperationalState state, Firewall firewall)
        {
            lastState = state;
            if (state == OperationalState.Connected)
            {
                if (bypassProcesses.Any())
                {
                    Enable();
                }
            }
            else
            {
                Disable();
            }
        }

        public void UpdateProcesses(IEnumerable<string> processes)
        {
            // Deferred LINQ: AddRange and the Any/First checks below each enumerate processes
            // again, so the source sequence must be safe to enumerate more than once.
            processes = processes.Where(p => !string.IsNullOrEmpty(p));
            // Permits for the old paths are revoked first, so a path dropped from the list does
            // not stay permitted.
            if (IsEnabled)
            {
                foreach (var path in bypassProcesses)
                {
                    guard.RemoveProcessPermit(path);
                }
            }

            bypassProcesses.Clear();
            bypassProcesses.AddRange(processes);

            // Only an already enabled module re-permits here; otherwise OnEnable grants the
            // permits when the module is enabled.
            if (IsEnabled)
            {
                foreach (var item in bypassProcesses)
                {
                    guard.PermitProcess(item);
                }
            }
            
            UpdateFilteringRules();
            UpdateBindingRules();
            OnRulesChanged();
            
            // Only when the last Update was Connected does the new list switch the module: a
            // non-empty list enables it, an empty one disables it.
            if (lastState == OperationalState.Connected)
            {
                if (processes.Any() && !string.IsNullOrEmpty(processes.First()))
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }

        /// <summary>
        /// Permits every listed path, then signals a rules change.
        /// </summary>
        protected override void OnEnable()
        {
            foreach (var path in bypassProcesses)
            {
                guard.PermitProcess(path);
            }
            OnRulesChanged();
        }

        /// <summary>
        /// Revokes permits for every listed path; the rule lists stay as they are and only
        /// UpdateProcesses rebuilds them.
        /// </summary>
        protected override void OnDisable()
        {
            foreach (var path in bypassProcesses)
            {
                guard.RemoveProcessPermit(path);
            }
        }
        
        /// <summary>
        /// Rebuilds the list from scratch with one filter rule per process path, each described by
        /// that path.
        /// </summary>
        private void UpdateFilteringRules()
        {
            FilteringRules.Clear();
            FilteringRules.AddRange(
                bypassProcesses.Select(processName => Context
                    .CreateFilteringRule(MODULENAME, $"Process bypass {processName}")
                    .WithProcessName(processName)
                    .WithFilteringFlags(FilteringFlags.Filter).Build(1000)
                ));
        }

        /// <summary>
        /// Looks up the current primary interface; if the catalog finds it, takes its first non-Any
        /// IPv4 address and, when IPV6ENABLED, its first IPv6 address, then builds one binding rule
        /// per process for each family that has an address. If the interface is not found, all
        /// binding rules are cleared.
        /// </summary>
        private void UpdateBindingRules()
        {
            var tunnelProvider = serviceProvider.GetRequiredService<TunnelProvider>();
            var currentDefaultInterface = tunnelProvider.PrimaryNetworkInterface;
            if (NetworkInterfaceCatalog.TryGetNetworkInterface(currentDefaultInterface, out var networkInterface))
            {
                var defaultIpAddresses = networkInterface
                    .GetIpAddresses()
                    .Where(x => !x.IsAny())
                    .Select(x => x.Address)
                    .ToArray();
                
                var bypassV4Address = defaultIpAddresses
                    .FirstOrDefault(x => x.IsIpV4());
                
                var bypassV6Address = Configuration.IPV6ENABLED
                    ? defaultIpAddresses.FirstOrDefault(x => x.IsIpV6())
                    : null;
                
                
                BindingRules.Clear();
                // CreateBindingRules is an iterator; AddRange enumerates it at once, so the rules
                // capture the process list and addresses as they are during this call.
                BindingRules.AddRange(CreateBindingRules());

                IEnumerable<BindingRule> CreateBindingRules()
                {
                    if (bypassV4Address != null)
                    {
                        foreach (var processName in bypassProcesses)
                        {
                            yield return Context.CreateBindingRule(MODULENAME)
                                .WithProcessName(processName)
                                .WithAddressFamily(AddressFamily.InterNetwork)
                                .WithNewLocalIPAddress(bypassV4Address)
                                .WithFilteringFlags(FilteringFlags.Filter).Build();
                        }
                    }
                    
                    if (Configuration.IPV6ENABLED && bypassV6Address != null)
                    {
                        foreach (var processName in bypassProcesses)
                        {
                            yield return Context.CreateBindingRule(MODULENAME)
                                .WithProcessName(processName)
                                .WithAddressFamily(AddressFamily.InterNetworkV6)
                                .WithNewLocalIPAddress(bypassV6Address)
                                .WithFilteringFlags(FilteringFlags.Filter).Build();
                        }
                    }
                }
            }
            else
            {
                BindingRules.Clear();
            }
        }
    }
}
