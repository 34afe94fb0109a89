using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using Xunit;
using RuleAction = UnifiedSDK.Tunnel.Model.Common.RuleAction;

namespace UnifiedSDK.Tunnel.Tests;

/// <summary>
/// The firewall's modules on the tunnel's state changes, as TunnelProvider hands them to the firewall.
/// </summary>
public sealed class FirewallStateTests
{
    [Fact]
    public void RouteViaVpnDomainSeenInDnsAnswerGetsStaticRouteThroughTheTunnel()
    {
        var firewall = SdkSetup.EnableFirewallAndNetFilter();
        // The domain is listed before the tunnel connects, so the route must come from the answer
        // seen afterwards.
        firewall.RouteViaVpnDomains.UpdateDomains(["vpn.example"]);

        // The tunnel comes up on the loopback adapter, as TunnelProvider records it, with route via VPN asked for.
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);
        // The last argument is true: route via VPN is asked for on connect.
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, true);

        var answer = IPAddress.Parse("198.51.100.9");
        try
        {
            // UDP socket 54, owned by this process, is bound to port 50054 so the answer has a
            // flow to arrive on.
            Assert.True(NFAPI.UdpCreate(54, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 50054)));
            // A datagram from port 53 carries an answer with flags 0x8180 (a response with
            // recursion desired and available and no error) for an A record of vpn.example.
            NFAPI.UdpData(54, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "vpn.example", 1, answer));

            // The route must be a /32 host route to the answered address on the loopback
            // interface's index, read from the IPv4 route table.
            Assert.Contains(UnsafeNativeMethods.EnumIpForwardTable(AddressFamily.InterNetwork), route =>
                route.DestinationPrefix.PrefixLength == 32
                && route.DestinationPrefix.Prefix.ToIpAddress().Equals(answer)
                && route.InterfaceIndex == (uint)NetworkInterfaceIndex.Loopback.Index);
        }
        finally
        {
            NFAPI.UdpClose(54);
            firewall.DisableFeatureModules();
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    [Fact]
    public void RouteViaVpnProcessesTakeTheTunnelOnlyWhileTheModuleIsOn()
    {
        var firewall = SdkSetup.EnableFirewallAndNetFilter();
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);
        // Starting from Disconnected gives a known state before the selection is made.
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
        var own = Path.GetFileName(Environment.ProcessPath)!;
        try
        {
            // Chosen before the tunnel comes up without route via VPN, then switched on.
            firewall.RouteViaVpnProcesses.UpdateProcesses([own]);
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);
            // The module is switched on only after connecting without route via VPN, so the
            // earlier selection must still take effect.
            firewall.RouteViaVpnProcessesModule.Enable();
            Assert.True(NFAPI.TcpConnect(56, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 0), new IPEndPoint(IPAddress.Parse("198.51.100.9"), 443)));
            Assert.Equal(IPAddress.Loopback, BypassProcessesTests.LocalAddress(56));

            // Switched off, a new selection gets no permit.
            firewall.RouteViaVpnProcessesModule.Disable();
            // Permit filters are counted before the selection changes; an equal count afterwards
            // shows no permit was added for the new process.
            int permits = KillSwitchTests.CountFilters(KillSwitchTests.FwpActionPermit);
            firewall.RouteViaVpnProcesses.UpdateProcesses([own, "sleep"]);
            Assert.Equal(permits, KillSwitchTests.CountFilters(KillSwitchTests.FwpActionPermit));
        }
        finally
        {
            NFAPI.TcpClose(56);
            firewall.DisableFeatureModules();
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            // An empty selection keeps this process's name from being routed in later tests.
            firewall.RouteViaVpnProcesses.UpdateProcesses([]);
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    [Fact]
    public void DefenceModulesStartVpnMarksRequiredComeOnWhenConnected()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        // Connecting is entered before the modules are marked required, as TunnelProvider does, so
        // nothing is enabled until Connected.
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnecting, null!, false);
        // As TunnelProvider configures them before connecting.
        firewall.PreventIPLeakModule.IsRequired = true;
        firewall.LocalNetworkFirewallModule.Action = RuleAction.Block;
        try
        {
            Assert.False(firewall.PreventIPLeak.IsEnabled);

            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);

            Assert.True(firewall.PreventIPLeak.IsEnabled);
            Assert.True(firewall.LocalNetworkDefence.IsEnabled);
        }
        finally
        {
            firewall.DisableDefenceModules();
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            firewall.PreventIPLeakModule.IsRequired = false;
            firewall.LocalNetworkFirewallModule.Action = RuleAction.Nothing;
        }
    }

    [Fact]
    public void LocalNetworkRuleChangedWhileConnectedStaysInForce()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        firewall.LocalNetworkFirewallModule.Action = RuleAction.Block;
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);
        try
        {
            // Changing the action from Block to Permit while connected must not turn the module
            // off.
            firewall.LocalNetworkDefence.Action = RuleAction.Permit;

            Assert.True(firewall.LocalNetworkDefence.IsEnabled);
        }
        finally
        {
            firewall.DisableDefenceModules();
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            firewall.LocalNetworkFirewallModule.Action = RuleAction.Nothing;
        }
    }

    [Fact]
    public void DnsMonitorReportsTheDomainOfADnsAnswerWhileDisconnected()
    {
        var firewall = SdkSetup.EnableFirewallAndNetFilter();
        var queried = new List<string>();
        // The handler gathers every reported domain list; it is removed in finally because the DNS
        // monitor outlives the test.
        EventHandler<ValueEventArgs<List<string>>> handler = (_, e) => queried.AddRange(e.Value);
        firewall.DnsMonitor.DomainQueried += handler;
        firewall.DnsMonitor.Enable();
        try
        {
            Assert.True(NFAPI.UdpCreate(55, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 50055)));
            NFAPI.UdpData(55, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "monitor.example", 1, IPAddress.Parse("198.51.100.10")));

            // Exactly the one queried domain is reported, with the tunnel never connected.
            Assert.Equal(["monitor.example"], queried);
        }
        finally
        {
            NFAPI.UdpClose(55);
            firewall.DnsMonitor.Disable();
            firewall.DnsMonitor.DomainQueried -= handler;
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }
}
