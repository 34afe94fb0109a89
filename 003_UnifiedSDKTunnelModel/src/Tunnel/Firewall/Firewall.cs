/*
 * Gathers twelve firewall modules, the WFP guard and two NetFilter rule consumers behind one
 * interface. The constructor subscribes to each module's RulesChanged and StateChanged events, and
 * both lead to ConsumeRules. ConsumeRules collects the filtering and binding rules of every
 * enabled module and, under a lock, passes each kind as one list to its consumer. Enable starts
 * with the guard and Disable ends with it, and tunnel state changes decide which modules come on
 * before all of them are updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall
{
    /// <summary>
    /// Holds the firewall modules over the WFP guard and the NetFilter rule consumers. Whenever a
    /// module changes its rules or its state, the rules of all enabled modules are handed to the
    /// consumers as one set.
    /// </summary>
    internal sealed class Firewall : IFirewall
    {
        private readonly UltimateGuard guard;
        private readonly IFilteringRuleConsumer filteringRuleConsumer;
        private readonly IBindingRuleConsumer bindingRuleConsumer;
        /// <summary>
        /// Kept in a field because no property exposes it; it is still in the modules array and in
        /// DisableFeatureModules.
        /// </summary>
        private readonly TunnelDnsWatcherModule tunnelDnsWatcherModule;
        /// <summary>
        /// Fixed in construction order; rules are gathered in this order, so the kill switch's
        /// rules come first in each consumed list.
        /// </summary>
        private readonly FirewallModuleBase[] modules;
        /// <summary>
        /// Serializes ConsumeRules, so two module events never hand the consumers interleaved rule
        /// sets.
        /// </summary>
        private readonly object rulesLock = new();
        /// <summary>
        /// The adapter the kill switch currently permits; Unknown means none.
        /// </summary>
        private NetworkInterfaceIndex virtualAdapterInterfaceIndex = NetworkInterfaceIndex.Unknown;

        public Firewall(
            UltimateGuard guard,
            IFilteringRuleConsumer filteringRuleConsumer,
            IBindingRuleConsumer bindingRuleConsumer,
            UltimateGuardKillSwitchFirewallModule killswitchModule,
            UltimateGuardPreventIPLeakFirewallModule preventIPLeakModule,
            UltimateGuardLocalNetworkFirewallModule localNetworkFirewallModule,
            DnsMonitorModule dnsMonitorModule,
            ThrottlingModule throttlingModule,
            AutoBypassProcessesFirewallModule autoBypassProcessesModule,
            AutoBypassDomainsFirewallModule autoBypassDomainsModule,
            ManualBypassProcessesFirewallModule manualBypassProcessesModule,
            ManualBypassDomainsFirewallModule manualBypassDomainsModule,
            RouteViaVpnProcessesFirewallModule routeViaVpnProcessesModule,
            RouteViaVpnDomainsFirewallModule routeViaVpnDomainsModule,
            TunnelDnsWatcherModule tunnelDnsWatcherModule)
        {
            this.guard = guard;
            this.filteringRuleConsumer = filteringRuleConsumer;
            this.bindingRuleConsumer = bindingRuleConsumer;
            this.tunnelDnsWatcherModule = tunnelDnsWatcherModule;
            KillswitchModule = killswitchModule;
            PreventIPLeakModule = preventIPLeakModule;
            LocalNetworkFirewallModule = localNetworkFirewallModule;
            DnsMonitorModule = dnsMonitorModule;
            ThrottlingModule = throttlingModule;
            AutoBypassProcessesModule = autoBypassProcessesModule;
            AutoBypassDomainsModule = autoBypassDomainsModule;
            ManualBypassProcessesModule = manualBypassProcessesModule;
            ManualBypassDomainsModule = manualBypassDomainsModule;
            RouteViaVpnProcessesModule = routeViaVpnProcessesModule;
            RouteViaVpnDomainsModule = routeViaVpnDomainsModule;

            modules =
            [
                killswitchModule, preventIPLeakModule, localNetworkFirewallModule, dnsMonitorModule, throttlingModule,
                autoBypassProcessesModule, autoBypassDomainsModule, manualBypassProcessesModule, manualBypassDomainsModule,
                routeViaVpnProcessesModule, routeViaVpnDomainsModule, tunnelDnsWatcherModule,
            ];

            // Subscribed for the object's lifetime; Dispose removes the same handlers.
            foreach (var module in modules)
            {
                module.RulesChanged += ModuleRulesChanged;
                module.StateChanged += ModuleStateChanged;
            }
        }

        /// <summary>
        /// Raised with true when the kill switch module reports Active, and with false for any
        /// other state.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> KillSwitchChanged;

        public bool Enabled { get; private set; }

        internal UltimateGuardKillSwitchFirewallModule KillswitchModule { get; }

        internal UltimateGuardPreventIPLeakFirewallModule PreventIPLeakModule { get; }

        internal UltimateGuardLocalNetworkFirewallModule LocalNetworkFirewallModule { get; }

        internal DnsMonitorModule DnsMonitorModule { get; }

        internal ThrottlingModule ThrottlingModule { get; }

        internal AutoBypassProcessesFirewallModule AutoBypassProcessesModule { get; }

        internal AutoBypassDomainsFirewallModule AutoBypassDomainsModule { get; }

        internal ManualBypassProcessesFirewallModule ManualBypassProcessesModule { get; }

        internal ManualBypassDomainsFirewallModule ManualBypassDomainsModule { get; }

        internal RouteViaVpnProcessesFirewallModule RouteViaVpnProcessesModule { get; }

        internal RouteViaVpnDomainsFirewallModule RouteViaVpnDomainsModule { get; }

        public IThrottlingModule Throttling => ThrottlingModule;

        public IKillSwitchModule Killswitch => KillswitchModule;

        public IDnsMonitorModule DnsMonitor => DnsMonitorModule;

        public IDefenceModule PreventIPLeak => PreventIPLeakModule;

        public IBypassProcessesModule AutoBypassProcesses => AutoBypassProcessesModule;

        public IBypassDomainsModule AutoBypassDomains => AutoBypassDomainsModule;

        public IBypassDomainsModule ManualBypassDomains => ManualBypassDomainsModule;

        public IBypassProcessesModule ManualBypassProcesses => ManualBypassProcessesModule;

        public IRouteViaVpnProcessesModule RouteViaVpnProcesses => RouteViaVpnProcessesModule;

        public IRouteViaVpnDomainsModule RouteViaVpnDomains => RouteViaVpnDomainsModule;

        public ILocalNetworkModule LocalNetworkDefence => LocalNetworkFirewallModule;

        public void Enable()
        {
            // The guard comes up before the consumers; Disable takes it down last.
            guard.Enable();
            filteringRuleConsumer.Enable();
            bindingRuleConsumer.Enable();
            // Set only after all three calls return, so a throwing call leaves Enabled unchanged.
            Enabled = true;
        }

        public void Disable()
        {
            // Every module is switched off before the consumers and the guard, so no module stays
            // on once the firewall is off.
            foreach (var module in modules)
            {
                module.Disable();
            }

            filteringRuleConsumer.Disable();
            bindingRuleConsumer.Disable();
            guard.Disable();
            Enabled = false;
        }

        /// <summary>
        /// Only the three defence modules; throttling, the DNS monitor and the feature modules keep
        /// their state.
        /// </summary>
        public void DisableDefenceModules()
        {
            KillswitchModule.Disable();
            PreventIPLeakModule.Disable();
            LocalNetworkFirewallModule.Disable();
        }

        /// <summary>
        /// The defence modules stay as they are while the kill switch is to be kept.
        /// </summary>
        internal void DisableDefenceModulesIfNecessary(bool keepKillSwitchEnabled)
        {
            if (!keepKillSwitchEnabled)
            {
                DisableDefenceModules();
            }
        }

        /// <summary>
        /// Switches off the split tunnelling modules and the tunnel DNS watcher.
        /// </summary>
        internal void DisableFeatureModules()
        {
            AutoBypassProcessesModule.Disable();
            AutoBypassDomainsModule.Disable();
            ManualBypassProcessesModule.Disable();
            ManualBypassDomainsModule.Disable();
            RouteViaVpnProcessesModule.Disable();
            RouteViaVpnDomainsModule.Disable();
            tunnelDnsWatcherModule.Disable();
        }

        /// <summary>
        /// On Connected the route-via-VPN modules come on when the start asked for them, and the
        /// defence modules that the start marked required; the modules then follow the state.
        /// </summary>
        internal void UpdateRulesOnTunnelStateChange(OperationalState state, ITunnel tunnel, bool routeViaVpnEnabled)
        {
            // Example: TunnelConnected with routeViaVpnEnabled false leaves both route-via-VPN
            // modules as they were, while the local network module is enabled on every connect.
            if (state == OperationalState.TunnelConnected)
            {
                if (routeViaVpnEnabled)
                {
                    RouteViaVpnProcessesModule.Enable();
                    RouteViaVpnDomainsModule.Enable();
                }

                if (PreventIPLeakModule.IsRequired)
                {
                    PreventIPLeakModule.Enable();
                }

                LocalNetworkFirewallModule.Enable();
            }

            // Runs for every state and after the enabling above, so modules switched on here
            // already get the Connected update.
            foreach (var module in modules)
            {
                module.Update(state, this);
            }
        }

        /// <summary>
        /// The kill switch lets through the traffic of the tunnel's virtual adapter.
        /// </summary>
        internal void UpdateVirtualAdapterInterfaceIndex(NetworkInterfaceIndex index)
        {
            // The same index twice is a no-op, so the permit is not removed and then added again.
            if (index == virtualAdapterInterfaceIndex)
            {
                return;
            }

            // The old permit is removed before the new one is added, and an Unknown index skips
            // its side; for example, going from 12 to Unknown only removes 12.
            if (virtualAdapterInterfaceIndex != NetworkInterfaceIndex.Unknown)
            {
                KillswitchModule.RemoveAdapterPermit(virtualAdapterInterfaceIndex);
            }

            virtualAdapterInterfaceIndex = index;

            if (index != NetworkInterfaceIndex.Unknown)
            {
                KillswitchModule.PermitAdapter(index);
            }
        }

        /// <summary>
        /// The modules and the guard belong to the service container, which disposes them.
        /// </summary>
        public void Dispose()
        {
            foreach (var module in modules)
            {
                module.RulesChanged -= ModuleRulesChanged;
                module.StateChanged -= ModuleStateChanged;
            }
        }

        private void ModuleRulesChanged(object sender, EventArgs e)
        {
            ConsumeRules();
        }

        private void ModuleStateChanged(object sender, ModuleStateChangedEventArgs e)
        {
            // A reference check: only the kill switch instance raises KillSwitchChanged.
            if (sender == KillswitchModule)
            {
                KillSwitchChanged?.Invoke(this, new ValueEventArgs<bool>(e.State == State.Active));
            }

            // A module with no rules adds nothing to the consumed sets when it turns on or off, so
            // no new set is sent for it.
            if (((FirewallModuleBase)sender).FilteringRules.Count > 0 || ((FirewallModuleBase)sender).BindingRules.Count > 0)
            {
                ConsumeRules();
            }
        }

        /// <summary>
        /// The rules are for the NetFilter driver; while it is disabled nothing takes them.
        /// </summary>
        private void ConsumeRules()
        {
            // Checked outside the lock. With NetFilter off, nothing is sent, and the next call
            // after it comes on sends the full set.
            if (!SdkProvider.NetFilterSdkProvider.IsNetFilterEnabled)
            {
                return;
            }

            lock (rulesLock)
            {
                // The enabled modules are read once, so both consumers get rules from the same
                // modules.
                List<FirewallModuleBase> enabledModules = modules.Where(module => module.IsEnabled).ToList();
                // Each call passes the full rule set of all enabled modules, not a difference; an
                // empty list means no rules.
                filteringRuleConsumer.Consume(enabledModules.SelectMany(module => module.FilteringRules).ToList());
                bindingRuleConsumer.Consume(enabledModules.SelectMany(module => module.BindingRules).ToList());
            }
        }
    }
}
