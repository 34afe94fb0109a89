using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Backend.Stub;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class WireguardTunnelTests
{
    /// <summary>
    /// Signed in and given credentials by the backend stand-in, the tunnel is started from a
    /// configuration text whose Address is this machine's loopback address, so the stand-in's
    /// adapter is the loopback interface.
    /// </summary>
    [Fact]
    public async Task WireguardConnectsOnTheAdapterOfItsAddressReportsTrafficAndStops()
    {
        var configuration = SdkProvider.Configuration;
        configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        configuration.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(configuration.NetFilterApi64Directory);
        File.WriteAllBytes(configuration.NFApiPath, []);
        NetFilterDriver.Register("netfilter2");
        var port = FreePort();
        await using var backend = await BackendStub.StartAsync(port, Path.Combine(AppContext.BaseDirectory, "backend-data.json"));
        // The steps of SdkProvider.Initialize after its code-signing check, which cannot pass here.
        SdkProvider.BackendProvider.Initialize(new Uri($"http://127.0.0.1:{port}/"));
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        firewall.DisableFeatureModules();
        SdkProvider.NetFilterSdkProvider.EnableNetFilter("netfilter2");
        foreach (var (name, value) in new (string, object)[] { ("AppVersion", new Version(1, 0)), ("CarrierId", "sample_carrier"), ("DeviceId", "device-1"), ("IsInitialized", true) })
            typeof(SdkProvider).GetProperty(name)!.SetValue(null, value);
        firewall.ManualBypassProcesses.Enable();

        var provider = SdkProvider.GetRequiredService<TunnelProvider>();
        var states = new List<StateChangedEventArgs>();
        var stopped = new TaskCompletionSource();
        var counted = new TaskCompletionSource<TrafficCountersEventArgs>();
        provider.NotificationProxy.StateChanged += (_, e) =>
        {
            lock (states) states.Add(e);
            if (e.State is OperationalState.TunnelDisconnected or OperationalState.Error && states.Any(s => s.State == OperationalState.TunnelConnected))
                stopped.TrySetResult();
        };
        var tunnelStates = new List<OperationalState>();
        provider.TunnelCreated += (_, e) => e.Value!.StateChanged += (_, s) => { lock (tunnelStates) tunnelStates.Add(s.State); };
        provider.NotificationProxy.TrafficChanged += (_, e) =>
        {
            if (e.Rx >= 2000 && e.Tx >= 2000) counted.TrySetResult(e);
        };
        var loopback = NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        // As the service does before StartVpn: sign in and take the VPN credentials.
        var login = await SdkProvider.BackendProvider.LoginAsync(new LoginRequest { Method = "firebase", Token = "alice-password" });
        var credentials = await SdkProvider.BackendProvider.GetCredentialsAsync("sample_carrier", login.AccessToken, null, Protocol.Wireguard, "1.0", false);

        await provider.StartTunnelAsync(new Parameters(credentials.Credentials, login.AccessToken), CancellationToken.None);
        Assert.Equal(loopback.GetIndex(), provider.TunnelNetworkInterface);
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            await udp.SendAsync(new byte[2000], new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)udp.Client.LocalEndPoint!).Port));
        await counted.Task.WaitAsync(TimeSpan.FromSeconds(10));

        await provider.StopTunnelAsync(false);
        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // The tunnel goes Disconnected; the provider, having let go of the tunnel's events for the
        // stop, reports a plain stop as Error with no error, as its StopTunnelInternalAsync says.
        // ResetState reports Disconnected first only when an earlier test left the state elsewhere.
        lock (tunnelStates)
            Assert.Equal([OperationalState.TunnelConnecting, OperationalState.TunnelConnected, OperationalState.TunnelDisconnected], tunnelStates);
        lock (states)
        {
            var started = states.SkipWhile(s => s.State == OperationalState.TunnelDisconnected).ToList();
            Assert.Equal([OperationalState.TunnelConnecting, OperationalState.TunnelConnected, OperationalState.Error], started.Select(s => s.State));
            Assert.Equal(loopback.GetIndex().Index, started[1].TunnelAdapterIndex);
            Assert.Equal(OperationalError.None, started[2].Error);
        }
        Assert.False(firewall.ManualBypassProcesses.IsEnabled);
        Assert.False(firewall.Killswitch.IsEnabled);
        SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private sealed class Parameters(Credentials credentials, string accessToken) : IStartWireguardTunnelParameters
    {
        public Protocol Protocol => Protocol.Wireguard;

        public Credentials Credentials => credentials;

        public bool EnableKillSwitch => false;

        public bool EnablePreventIpLeak => false;

        public bool BlockLocalNetworks => false;

        public bool RouteViaVpnEnabled => true;

        public string AccessToken => accessToken;

        public string Config => """
            [Interface]
            PrivateKey = yAnz5TF+lXXJte14tji3zlMNq+hd2rYUIgJBgB3fBmk=
            Address = 127.0.0.1/32

            [Peer]
            PublicKey = xTIBA5rboUvnH4htodjb6e697QjLERt1NAB4mZqp8Dg=
            Endpoint = 127.0.0.1:51820
            AllowedIPs = 0.0.0.0/0
            """;

        public ServiceConfiguration ServiceConfiguration => null!;

        public bool EnableLogging => true;

        public ReadOnlyCollection<Uri> PersonalBridgeNodes => null!;

        public string AdapterName => null!;
    }
}
