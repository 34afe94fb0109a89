/*
 * Keeps a list of process names meant to bypass the tunnel and, once enabled, asks the guard to
 * permit each one. UpdateProcesses replaces the list, moves guard permits only while the module is
 * enabled, then rebuilds the filtering and binding rules and raises a rules-changed notification.
 * Update records the last operational state so later process changes can enable or disable the
 * module on their own. Binding rules tie each process to the first usable IPv4 address, and
 * optionally IPv6 address, of the primary network interface.
 */
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass;

internal sealed class AutoBypassProcessesFirewallModule : FirewallModuleBase, IBypassProcessesModule
{
    private const string MODULENAME = "AutoBypassProcessesFirewallModule";

    private readonly List<string> bypassProcesses;
    private readonly Wfp.UltimateGuard guard;
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    /// Set by every Update call; UpdateProcesses reads it to decide whether a new list should
    /// enable or disable the module.
    /// </summary>
    private OperationalState lastState;

    public AutoBypassProcessesFirewallModule(IServiceProvider serviceProvider, IFirewallModuleContext context, Wfp.UltimateGuard guard)
        : base(context)
    {
        this.guard = guard;
        this.serviceProvider = serviceProvider;
        this.bypassProcesses = new List<string>();
    }

    internal override Boolean IsNetFilterModule => true;

    public override void Update(OperationalState state, Firewall firewall)
    {
        this.lastState = state;

        // Enabling needs a connected tunnel, the net filter on and a non-empty list; with an empty
        // list the module keeps whatever state it had, while any other state disables it.
        if (state == OperationalState.TunnelConnected && SdkProvider.NetFilterSdkProvider.IsNetFilterEnabled)
        {
            if (this.bypassProcesses.Count > 0)
            {
                this.Enable();
            }
        }
        else
        {
            this.Disable();
        }
    }

    public void UpdateProcesses(IEnumerable<String> processes)
    {
        // Runs before any change, so a throw here leaves the list, permits and rules untouched.
        SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();

        // The filter is lazy and runs again each time processes is enumerated below; null and
        // empty names are dropped.
        processes = processes.Where(p => !String.IsNullOrEmpty(p));

        // Old permits are withdrawn only while enabled, because only OnEnable and this method
        // grant them.
        if (this.IsEnabled)
        {
            foreach (String process in this.bypassProcesses)
            {
                this.guard.RemoveProcessPermit(process);
            }
        }

        this.bypassProcesses.Clear();
        this.bypassProcesses.AddRange(processes);

        if (this.IsEnabled)
        {
            foreach (String process in this.bypassProcesses)
            {
                this.guard.PermitProcess(process);
            }
        }

        // Rules are rebuilt whether or not the module is enabled, so they always match the current
        // list.
        this.UpdateFilteringRules();
        this.UpdateBindingRules();
        this.OnRulesChanged();

        if (this.lastState == OperationalState.TunnelConnected)
        {
            // Only acts while connected: for example ["", null] filters to nothing, so the module
            // is disabled.
            if (processes.Any() && !String.IsNullOrEmpty(processes.First()))
            {
                this.Enable();
            }
            else
            {
                this.Disable();
            }
        }
    }

    public override void Enable()
    {
        // When routing via the VPN is enabled, the call returns early, so OnEnable never runs and
        // no permits are granted.
        var svc = this.serviceProvider.GetRequiredService<TunnelProvider>();
        if (svc.RouteViaVpnEnabled)
        {
            return;
        }

        base.Enable();
    }

    protected override void OnEnable()
    {
        foreach (String process in this.bypassProcesses)
        {
            this.guard.PermitProcess(process);
        }

        // Raised after the permits so listeners see the module's rules once the processes are
        // already permitted.
        this.OnRulesChanged();
    }

    protected override void OnDisable()
    {
        foreach (String process in this.bypassProcesses)
        {
            this.guard.RemoveProcessPermit(process);
        }
    }

    private void UpdateFilteringRules()
    {
        // Cleared first so removed processes lose their rules; an empty list leaves no filtering
        // rules.
        this.FilteringRules.Clear();
        if (this.bypassProcesses.Count > 0)
        {
            this.FilteringRules.AddRange(this.bypassProcesses.Select(processName => this.Context.CreateFilteringRule(
                MODULENAME, $"Permit process bypass for {processName}")
                .WithProcessName(processName)
                .WithFilteringFlags(FilteringFlags.Filter)
                .Build(1000)));
        }
    }

    private void UpdateBindingRules()
    {
        this.BindingRules.Clear();
        if (this.bypassProcesses.Count > 0)
        {
            var tunnelProvider = this.serviceProvider.GetRequiredService<TunnelProvider>();
            var networkInterfaceId = tunnelProvider.PrimaryNetworkInterface;
            // If the primary interface is not found, no binding rules are produced even with
            // processes listed.
            if (UnifiedSDK.Tunnel.Model.Common.Networking.NetworkInterfaceCatalog.TryGetNetworkInterface(networkInterfaceId, out var primaryNetworkInterface))
            {
                // Addresses that IsAny reports are skipped, so a process is only ever bound to a
                // concrete local address.
                var bypassIpAddresses = primaryNetworkInterface.GetIpAddresses()
                        .Where(x => !x.IsAny())
                        .Select(x => x.Address)
                        .ToArray();

                var bypassV4Address = bypassIpAddresses.FirstOrDefault(x => x.IsIpV4());
                // IPv6 binding is considered only when SdkConfiguration.IPV6ENABLED is set;
                // otherwise the address stays null.
                var bypassV6Address = SdkConfiguration.IPV6ENABLED ? bypassIpAddresses.FirstOrDefault(x => x.IsIpV6()) : null;


                // One rule per process per address family, so two processes with both addresses
                // yield four binding rules.
                if (bypassV4Address != null)
                {
                    foreach (var bindingRule in this.bypassProcesses.Select(
                                processName => this.Context.CreateBindingRule(MODULENAME)
                                    .WithProcessName(processName)
                                    .WithAddressFamily(AddressFamily.InterNetwork)
                                    .WithNewLocalIPAddress(bypassV4Address)
                                    .WithFilteringFlags(FilteringFlags.Filter)
                                    .Build()))
                    {
                        this.BindingRules.Add(bindingRule);
                    }
                }

                if (bypassV6Address != null)
                {
                    foreach (var bindingRule in this.bypassProcesses.Select(
                                processName => this.Context.CreateBindingRule(MODULENAME)
                                    .WithProcessName(processName)
                                    .WithAddressFamily(AddressFamily.InterNetworkV6)
                                    .WithNewLocalIPAddress(bypassV6Address)
                                    .WithFilteringFlags(FilteringFlags.Filter)
                                    .Build()))
                    {
                        this.BindingRules.Add(bindingRule);
                    }
                }
            }
        }
    }
}
