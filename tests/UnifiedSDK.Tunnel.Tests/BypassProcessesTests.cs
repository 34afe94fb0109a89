/*
 * Checks that processes on the bypass lists have their TCP connections bound to the primary
 * interface's IPv4 address only while the tunnel is connected. The firewall and net filter are
 * enabled, and the tunnel provider is given the loopback adapter as its tunnel interface, with
 * route via VPN off. Connections are then opened through NFAPI with a process id before, during
 * and after a connected state, and their local address is read back. The finally block closes
 * every connection id and switches off what the test turned on, since SdkProvider's state is
 * shared across tests.
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class BypassProcessesTests
{
    [Fact]
    public void BypassProcessesAreBoundToThePrimaryInterfaceWhileConnected()
    {
        // What SdkProvider.Initialize sets up (its code-signing check cannot pass here).
        SdkProvider.BackendProvider.Initialize(new Uri("http://127.0.0.1/"));
        var firewall = SdkSetup.EnableFirewallAndNetFilter();

        // The tunnel comes up on the loopback adapter, all traffic not routed through it by force.
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        // Both properties have non-public setters, so reflection sets them. The loopback tunnel
        // keeps the primary adapter distinct from the tunnel adapter, so a bound bypass connection
        // can be told apart.
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.RouteViaVpnEnabled), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, false);
        Assert.True(NetworkInterfaceCatalog.TryGetNetworkInterface(tunnelProvider.PrimaryNetworkInterface, out NetworkInterface? primary));
        // First throws if the primary interface has no IPv4 unicast address, because every
        // assertion compares IPv4 local addresses.
        var primaryAddress = primary!.GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address;

        // A second process named sleep, to be matched by the auto bypass list by name.
        using var other = Process.Start(new ProcessStartInfo("sleep", "30"))!;
        firewall.ManualBypassProcesses.Enable();
        firewall.ManualBypassProcesses.UpdateProcesses([Path.GetFileName(Environment.ProcessPath)!]);
        firewall.AutoBypassProcesses.UpdateProcesses(["sleep"]);
        var local = new IPEndPoint(IPAddress.Any, 0);
        var remote = new IPEndPoint(IPAddress.Parse("198.51.100.9"), 443);
        try
        {
            // Connection 61 is made before any connected state, so its local address stays
            // unspecified even with the manual bypass list on.
            Assert.True(NFAPI.TcpConnect(61, (uint)Environment.ProcessId, local, remote));
            Assert.Equal(IPAddress.Any, LocalAddress(61));

            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelConnected, null!, false);
            Assert.True(firewall.AutoBypassProcesses.IsEnabled);
            Assert.True(NFAPI.TcpConnect(62, (uint)Environment.ProcessId, local, remote));
            Assert.True(NFAPI.TcpConnect(63, (uint)other.Id, local, remote));
            Assert.Equal(primaryAddress, LocalAddress(62));
            Assert.Equal(primaryAddress, LocalAddress(63));

            firewall.UpdateRulesOnTunnelStateChange(OperationalState.TunnelDisconnected, null!, false);
            Assert.False(firewall.AutoBypassProcesses.IsEnabled);
            // After the disconnect the auto bypass list is off, so a new connection from the sleep
            // process is no longer bound.
            Assert.True(NFAPI.TcpConnect(64, (uint)other.Id, local, remote));
            Assert.Equal(IPAddress.Any, LocalAddress(64));
        }
        finally
        {
            foreach (ulong id in new ulong[] { 61, 62, 63, 64 })
                NFAPI.TcpClose(id);
            other.Kill();
            firewall.ManualBypassProcesses.Disable();
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    /// <summary>
    /// Takes the four bytes at offset 4 of the connection's local address, which is where a
    /// sockaddr_in keeps its IPv4 address, after its family and port.
    /// </summary>
    internal static IPAddress LocalAddress(ulong id) => new(NFAPI.GetConnection(id)!.LocalAddress.AsSpan(4, 4));
}
