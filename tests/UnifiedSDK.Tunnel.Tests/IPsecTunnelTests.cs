using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;
using Xunit;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;
using Scm = UnifiedSDK.Tunnel.Model.Interop.UnsafeNativeMethods;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class IPsecTunnelTests
{
    /// <summary>
    /// TunnelProvider.StartTunnelAsync refuses IPsec here: SdkEnvironment.CheckProtocolSupportedForOs
    /// reads the Windows build from the registry. The test takes the tunnel from the container as
    /// the provider does after that check, with the entry named after this machine's loopback
    /// interface, which the RAS stand-in brings up as the connection's adapter.
    /// </summary>
    [Fact]
    public async Task IPsecConnectsOnTheAdapterNamedAfterItsEntryReportsTrafficAndStops()
    {
        InstallRequiredServices();
        // What SdkProvider.Initialize sets up after its code-signing check, which cannot pass here.
        SdkProvider.BackendProvider.Initialize(new Uri("http://127.0.0.1/"));
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        firewall.Killswitch.Enable();

        var loopback = NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        using var tunnel = SdkProvider.GetRequiredService<IPsecTunnel>();
        var states = new List<StateChangedEventArgs>();
        var counted = new TaskCompletionSource<TrafficCountersEventArgs>();
        tunnel.StateChanged += (_, e) => { lock (states) states.Add(e); };
        tunnel.TrafficChanged += (_, e) =>
        {
            if (e.Rx >= 2000 && e.Tx >= 2000) counted.TrySetResult(e);
        };

        await tunnel.StartVpn(new Parameters(loopback.Name), CancellationToken.None);
        // The kill switch, let go for the dial, is back on.
        Assert.True(firewall.Killswitch.IsEnabled);
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            await udp.SendAsync(new byte[2000], new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)udp.Client.LocalEndPoint!).Port));
        await counted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await tunnel.StopVpn();

        lock (states)
        {
            Assert.Equal([OperationalState.TunnelConnecting, OperationalState.TunnelConnected, OperationalState.TunnelDisconnected], states.Select(s => s.State));
            Assert.Equal(loopback.GetIndex().Index, states[1].TunnelAdapterIndex);
        }
        Assert.True(firewall.Killswitch.IsEnabled);
        firewall.Killswitch.Disable();
        firewall.KillswitchModule.IsRequired = false;
    }

    /// <summary>
    /// The same tunnel started again after a stop connects again and reports its traffic again.
    /// </summary>
    [Fact]
    public async Task IPsecStartsAgainAfterAStop()
    {
        InstallRequiredServices();
        SdkProvider.BackendProvider.Initialize(new Uri("http://127.0.0.1/"));
        SdkProvider.GetRequiredService<Firewall>().Enable();

        var loopback = NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        using var tunnel = SdkProvider.GetRequiredService<IPsecTunnel>();
        await tunnel.StartVpn(new Parameters(loopback.Name), CancellationToken.None);
        await tunnel.StopVpn();

        var counted = new TaskCompletionSource();
        tunnel.TrafficChanged += (_, _) => counted.TrySetResult();
        await tunnel.StartVpn(new Parameters(loopback.Name), CancellationToken.None);
        Assert.Equal(OperationalState.TunnelConnected, tunnel.TunnelState);
        await counted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await tunnel.StopVpn();
    }

    /// <summary>
    /// The Windows services the tunnel makes sure run (installed with Windows).
    /// </summary>
    private static void InstallRequiredServices()
    {
        var scm = Scm.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
        foreach (var name in IPsecTunnel.RequiredServiceNames())
            Scm.CloseServiceHandle(Scm.CreateService(scm, name, name, Win32.ServiceAccessRights.AllAccess,
                Win32.ServiceType.Win32OwnProcess, Win32.ServiceStartType.Demand, Win32.ServiceError.Normal, name, null, IntPtr.Zero, null, null, null));
        Scm.CloseServiceHandle(scm);
    }

    private sealed class Parameters(string adapterName) : IStartIPsecTunnelParameters
    {
        public Protocol Protocol => Protocol.IPsec;

        public Credentials Credentials { get; } = new()
        {
            UserName = "vpn-user", UserPassword = "vpn-password", Servers = { new ProvidedServer { Name = "us-1", Address = "127.0.0.1" } },
        };

        public bool EnableKillSwitch => true;

        public bool EnablePreventIpLeak => false;

        public bool BlockLocalNetworks => false;

        public bool RouteViaVpnEnabled => false;

        public string AccessToken => string.Empty;

        public string AdapterName => adapterName;
    }
}
