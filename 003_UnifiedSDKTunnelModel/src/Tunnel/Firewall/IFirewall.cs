/*
 * Is the public face of the firewall: an Enabled flag, Enable, Disable, Dispose and eleven modules
 * exposed as properties, each of them an IFirewallModule with its own Enable and Disable. Bypass
 * domains and bypass processes each appear twice, as an Auto and a Manual property of the same
 * interface type. Killswitch and PreventIPLeak are both typed as defence modules.
 */
using System;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall
{
    public interface IFirewall : IDisposable
    {
        bool Enabled { get; }

        IThrottlingModule Throttling { get; }

        IKillSwitchModule Killswitch { get; }

        IDnsMonitorModule DnsMonitor { get; }

        IDefenceModule PreventIPLeak { get; }

        IBypassProcessesModule AutoBypassProcesses { get; }

        IBypassDomainsModule AutoBypassDomains { get; }

        IBypassDomainsModule ManualBypassDomains { get; }

        IBypassProcessesModule ManualBypassProcesses { get; }

        IRouteViaVpnProcessesModule RouteViaVpnProcesses { get; }

        IRouteViaVpnDomainsModule RouteViaVpnDomains { get; }

        ILocalNetworkModule LocalNetworkDefence { get; }

        void DisableDefenceModules();
        void Enable();

        void Disable();
    }
}
