/*
 * Tests that domain-based routing follows DNS answers seen by the net filter. Each test enables
 * the firewall and net filter through SdkSetup and turns on a domain list. It then fakes a
 * connected tunnel by writing the tunnel interface through reflection. Next it feeds a built DNS
 * response into a UDP flow opened with NFAPI, and searches the IPv4 forwarding table for a route
 * to the answered address. The domain list and the connected state are set up before any DNS data
 * is fed in. The finally blocks undo each step: they close the flow, report the tunnel
 * disconnected, and disable the list and the net filter.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class BypassRouteTests
{
    [Fact]
    public void BypassDomainSeenInDnsAnswerGetsStaticRouteThroughPrimaryInterface()
    {
        var firewall = SdkSetup.EnableFirewallAndNetFilter();

        var bypass = firewall.ManualBypassDomains;
        bypass.Enable();
        // Only bypass.example is listed, and the DNS packet below answers exactly that name, so
        // the route checked at the end has to come from a match on it.
        bypass.UpdateDomains(["bypass.example"]);

        // The tunnel comes up on the loopback adapter, as TunnelProvider records it; the machine's
        // default route picks the primary adapter.
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        // The property is looked up as a non-public instance property and set by reflection.
        // Loopback is chosen so the tunnel adapter differs from the primary adapter the bypass
        // route must use.
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);
        // The connected state is reported after the tunnel interface is set, so the firewall sees
        // the tunnel on loopback when it applies its rules.
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);
        var primary = tunnelProvider.PrimaryNetworkInterface;
        // With an Unknown primary interface the route check below could not name an interface, so
        // the test stops here first.
        Assert.NotEqual(NetworkInterfaceIndex.Unknown, primary);

        var answer = IPAddress.Parse("198.51.100.7");
        try
        {
            // Opens a UDP flow with id 53, owned by this process and bound to local port 50053.
            // The same id keys UdpData and UdpClose. Each test uses its own id and port pair
            // (53/50053, 54/50054, 56/50056).
            Assert.True(NFAPI.UdpCreate(53, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 50053)));
            NFAPI.UdpData(53, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "bypass.example", 1, answer));

            // A /32 destination is a host route for just that address. It must sit on the primary
            // interface's index, not on the loopback tunnel.
            Assert.Contains(UnsafeNativeMethods.EnumIpForwardTable(AddressFamily.InterNetwork), route =>
                route.DestinationPrefix.PrefixLength == 32
                && route.DestinationPrefix.Prefix.ToIpAddress().Equals(answer)
                && route.InterfaceIndex == (uint)primary.Index);
        }
        finally
        {
            NFAPI.UdpClose(53);
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            bypass.Disable();
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    [Fact]
    public void RouteViaVpnDomainGoesThroughTheGatewayOfTheTunnelsNewInterface()
    {
        var firewall = SdkSetup.EnableFirewallAndNetFilter();

        var routeVia = firewall.RouteViaVpnDomains;
        routeVia.Enable();
        routeVia.UpdateDomains(["via.example"]);

        // The tunnel comes up on the loopback adapter, then reconnects on the primary adapter.
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        // The PropertyInfo is kept because this test writes the tunnel interface twice: once
        // before connecting and once between the two DNS answers.
        var tunnelInterface = typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!;
        tunnelInterface.SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);
        var primary = tunnelProvider.PrimaryNetworkInterface;

        var answer = IPAddress.Parse("198.51.100.8");
        try
        {
            Assert.True(NFAPI.UdpCreate(54, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 50054)));
            NFAPI.UdpData(54, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "via.example", 1, IPAddress.Parse("198.51.100.9")));
            // The tunnel interface moves to the primary adapter with no new state change, so the
            // second answer has to pick up the new interface.
            tunnelInterface.SetValue(tunnelProvider, primary);
            NFAPI.UdpData(54, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "via.example", 1, answer));

            // The expected next hop is the IPv4 default gateway of the primary adapter. A route
            // that only names the interface without this gateway fails the check.
            var gateway = RoutingTable.GetDefaultGatewayAddress(primary, AddressFamily.InterNetwork);
            Assert.Contains(UnsafeNativeMethods.EnumIpForwardTable(AddressFamily.InterNetwork), route =>
                route.DestinationPrefix.Prefix.ToIpAddress().Equals(answer)
                && route.InterfaceIndex == (uint)primary.Index
                && route.NextHop.ToIpAddress().Equals(gateway));
        }
        finally
        {
            NFAPI.UdpClose(54);
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            routeVia.Disable();
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    [Fact]
    public void RouteSharedByTwoBypassDomainsStaysWhenOneIsRemoved()
    {
        var firewall = SdkSetup.EnableFirewallAndNetFilter();

        var bypass = firewall.ManualBypassDomains;
        bypass.Enable();
        bypass.UpdateDomains(["a.example", "b.example"]);
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);
        firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);

        // Both names are served from the same address.
        var answer = IPAddress.Parse("198.51.100.8");
        try
        {
            Assert.True(NFAPI.UdpCreate(56, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 50056)));
            NFAPI.UdpData(56, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "a.example", 1, answer));
            NFAPI.UdpData(56, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsParsingTests.Packet(0x8180, "b.example", 1, answer));

            // Removing a.example leaves b.example, which resolved to the same 198.51.100.8. The
            // shared host route must therefore stay in the table.
            bypass.UpdateDomains(["b.example"]);

            Assert.Contains(UnsafeNativeMethods.EnumIpForwardTable(AddressFamily.InterNetwork), route =>
                route.DestinationPrefix.PrefixLength == 32
                && route.DestinationPrefix.Prefix.ToIpAddress().Equals(answer));
        }
        finally
        {
            NFAPI.UdpClose(56);
            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            bypass.Disable();
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }
}
