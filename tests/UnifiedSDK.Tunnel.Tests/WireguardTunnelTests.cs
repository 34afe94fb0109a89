using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Backend.Stub;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard;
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
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        await using var backend = await SdkSetup.InitializeAsync();
        var firewall = SdkProvider.GetRequiredService<Firewall>();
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

    /// <summary>
    /// A configuration the tunnel refuses (no Endpoint) is reported as the start's failure, not as
    /// NoInternetConnection: the internet check after the error reaches the backend on its own port.
    /// </summary>
    [Fact]
    public async Task ARefusedConfigurationIsReportedAsTheStartsFailureWhileTheBackendAnswers()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        await using var backend = await SdkSetup.InitializeAsync();
        var provider = SdkProvider.GetRequiredService<TunnelProvider>();
        var errors = new List<OperationalError>();
        provider.NotificationProxy.ErrorOccurred += (_, e) => { lock (errors) errors.Add(e.Error); };
        var login = await SdkProvider.BackendProvider.LoginAsync(new LoginRequest { Method = "firebase", Token = "alice-password" });
        var credentials = await SdkProvider.BackendProvider.GetCredentialsAsync("sample_carrier", login.AccessToken, null, Protocol.Wireguard, "1.0", false);

        var refused = await Assert.ThrowsAsync<TunnelException>(() => provider.StartTunnelAsync(new Parameters(credentials.Credentials, login.AccessToken, endpoint: ""), CancellationToken.None));

        Assert.Equal(OperationalError.InvalidConfiguration, refused.Error);
        lock (errors) Assert.Equal([OperationalError.TunnelProcessStartFailed], errors);
        SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }

    /// <summary>
    /// A tunnel that is not up in 30 seconds (its node gives an internal IP that no interface here
    /// carries) stops with the connect error and ends its session on the node.
    /// </summary>
    [Fact]
    public async Task ATunnelNotUpIn30SecondsReportsTheConnectErrorAndEndsItsSession()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        int port = SdkSetup.FreePort(), nodePort = SdkSetup.FreePort();
        var dataFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "backend-data.json");
        File.WriteAllText(dataFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "backend-data.json"))
            .Replace(":5443", $":{nodePort}").Replace("\"internal_ip\": \"127.0.0.1\"", "\"internal_ip\": \"198.51.100.7\""));
        await using var backend = await BackendStub.StartAsync(port, dataFile, nodePort);
        SdkSetup.Initialize(new Uri($"http://127.0.0.1:{port}/"));
        var login = await SdkProvider.BackendProvider.LoginAsync(new LoginRequest { Method = "firebase", Token = "alice-password" });
        var credentials = await SdkProvider.BackendProvider.GetCredentialsAsync("sample_carrier", login.AccessToken, null, Protocol.Wireguard, "1.0", false);
        using var tunnel = SdkProvider.GetRequiredService<WireguardTunnel>();
        var failed = new TaskCompletionSource<OperationalError>();
        tunnel.ErrorOccurred += (_, e) => { if (e.Error != OperationalError.None) failed.TrySetResult(e.Error); };

        // No configuration text: the node's answer makes it.
        await tunnel.StartVpn(new Parameters(credentials.Credentials, login.AccessToken, endpoint: null), CancellationToken.None);

        Assert.Equal(OperationalError.Connect, await failed.Task.WaitAsync(TimeSpan.FromSeconds(40)));
        for (var deadline = DateTime.Now.AddSeconds(10); backend.Disconnected.IsEmpty && DateTime.Now < deadline;)
            await Task.Delay(100);
        Assert.Single(backend.Disconnected);
        SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }

    /// <summary>
    /// ForceStop kills the running tunnel program, found by its process name.
    /// </summary>
    [Fact]
    public void ForceStopKillsTheRunningTunnelProgram()
    {
        SdkProvider.Configuration.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        var tunnel = SdkProvider.GetRequiredService<WireguardTunnel>();
        // Here a program's process name is its file name as it stands, so the copy has no extension.
        var program = Path.Combine(Path.GetDirectoryName(tunnel.ProcessPath)!, Path.GetFileNameWithoutExtension(tunnel.ProcessPath));
        Directory.CreateDirectory(Path.GetDirectoryName(program)!);
        File.Copy("/bin/sleep", program);
        using var running = Process.Start(program, "30");

        tunnel.ForceStop();

        Assert.True(running.WaitForExit(5000));
    }

    private sealed class Parameters(Credentials credentials, string accessToken, string? endpoint = "Endpoint = 127.0.0.1:51820") : IStartWireguardTunnelParameters
    {
        public Protocol Protocol => Protocol.Wireguard;

        public Credentials Credentials => credentials;

        public bool EnableKillSwitch => false;

        public bool EnablePreventIpLeak => false;

        public bool BlockLocalNetworks => false;

        public bool RouteViaVpnEnabled => true;

        public string AccessToken => accessToken;

        public string Config => endpoint == null ? null! : $"""
            [Interface]
            PrivateKey = yAnz5TF+lXXJte14tji3zlMNq+hd2rYUIgJBgB3fBmk=
            Address = 127.0.0.1/32

            [Peer]
            PublicKey = xTIBA5rboUvnH4htodjb6e697QjLERt1NAB4mZqp8Dg=
            {endpoint}
            AllowedIPs = 0.0.0.0/0
            """;

        public ServiceConfiguration ServiceConfiguration => null!;

        public bool EnableLogging => true;

        public ReadOnlyCollection<Uri> PersonalBridgeNodes => null!;

        public string AdapterName => null!;
    }
}
