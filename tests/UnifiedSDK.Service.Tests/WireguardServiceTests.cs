using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Backend.Stub;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.Model.EventArgs;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Tests;
using Xunit;

namespace UnifiedSDK.Service.Tests;

[Collection("SdkProvider")]
public class WireguardServiceTests(InProcessService service)
{
    /// <summary>
    /// StartVpn with WireGuard on the servers of the client's credentials: the tunnel opens a session
    /// on the backend stand-in's node API (https on 127.0.0.1 at its own port), whose internal IP
    /// 127.0.0.1 makes the loopback interface the WireGuard stand-in's adapter.
    /// </summary>
    [Fact]
    public async Task StartVpn_Wireguard_ConnectsOnTheNodeSessionCountsTrafficAndDisconnects()
    {
        int port = SdkSetup.FreePort(), nodePort = SdkSetup.FreePort();
        var dataFile = Path.Combine(service.DataDir, "backend-data.json");
        File.WriteAllText(dataFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "backend-data.json")).Replace(":5443", $":{nodePort}"));
        await using var backend = await BackendStub.StartAsync(port, dataFile, nodePort);
        using var sdk = service.CreateSdk();
        var states = new List<StateChangedEventArgs>();
        // The events come on the SDK's reader task, which disposing the SDK waits for.
        TaskCompletionSource connected = new(TaskCreationOptions.RunContinuationsAsynchronously), stopped = new(TaskCreationOptions.RunContinuationsAsynchronously);
        var counted = new TaskCompletionSource<TrafficChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        sdk.StateChanged += (_, e) =>
        {
            lock (states) states.Add(e);
            if (e.State == OperationalState.TunnelConnected) connected.TrySetResult();
            if (e.State is OperationalState.TunnelDisconnected or OperationalState.Error && connected.Task.IsCompleted) stopped.TrySetResult();
        };
        sdk.TrafficChanged += (_, e) => { if (e.Rx >= 2000 && e.Tx >= 2000) counted.TrySetResult(e); };
        service.Initialize(sdk, new Uri($"http://127.0.0.1:{port}/"));

        var login = sdk.Login(new LoginRequest { Method = "firebase", Token = "alice-password" });
        var given = sdk.GetCredentials(new GetCredentialsRequest { AccessToken = login.AccessToken, Protocol = Protocol.ChameleonTcp, VpnNode = new OptimalLocationNode() }).Credentials;
        var credentials = new Credentials { Protocol = Protocol.Wireguard, UserName = given.UserName, UserPassword = given.UserPassword };
        credentials.Servers.AddRange(given.Servers);
        // Route via VPN: the loopback carries no default route, and without it the provider's leak
        // check (the best interface is not the tunnel's) would stop the tunnel a second after Connected.
        Assert.Equal(ResponseResult.Ok, sdk.StartVpn(new StartVpnRequest { AccessToken = login.AccessToken, Credentials = credentials, EnableRouteViaVpn = true }).Result);
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));

        // The event carries no adapter index; the service's tunnel provider holds it.
        var loopback = NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        Assert.Equal(loopback.GetIPProperties().GetIPv4Properties().Index, SdkProvider.TunnelProvider.TunnelNetworkInterfaceIndex);
        Assert.Equal("us-1", sdk.GetConnectedServerInfo().Name);
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            await udp.SendAsync(new byte[2000], (IPEndPoint)udp.Client.LocalEndPoint!);
        await counted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var limit = sdk.ConfigureThrottling(new ThrottlingRequest { SetSpeedLimit = [new SetSpeedLimitRequest { SpeedLimitId = 1, DownloadSpeed = 1000, UploadSpeed = 500 }] });
        Assert.Equal(ResponseResult.Ok, Assert.Single(limit.SetSpeedLimit).Result);

        Assert.Equal(ResponseResult.Ok, sdk.StopVpn(new StopVpnRequest()).Result);
        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The tunnel provider reports a plain stop as Error with no error (its StopTunnelInternalAsync).
        lock (states)
        {
            var started = states.SkipWhile(s => s.State != OperationalState.TunnelConnecting).ToList();
            Assert.Equal([OperationalState.TunnelConnecting, OperationalState.TunnelConnected, OperationalState.Error], started.Select(s => s.State));
            Assert.Equal(OperationalError.None, started[2].Error);
        }
        for (var deadline = DateTime.Now.AddSeconds(10); backend.Disconnected.IsEmpty && DateTime.Now < deadline;)
            await Task.Delay(100);
        Assert.Single(backend.Disconnected);
    }

    /// <summary>
    /// A start that waits and fails leaves no attempt behind: the next StopVpn answers that the VPN
    /// is already disconnected instead of cancelling a connect.
    /// </summary>
    [Fact]
    public async Task StartVpn_WaitConnectedThatFails_LeavesNoAttemptToCancel()
    {
        var port = SdkSetup.FreePort();
        await using var backend = await BackendStub.StartAsync(port, Path.Combine(AppContext.BaseDirectory, "backend-data.json"));
        using var sdk = service.CreateSdk();
        service.Initialize(sdk, new Uri($"http://127.0.0.1:{port}/"));
        var credentials = new Credentials { Protocol = Protocol.Wireguard, UserName = "u", UserPassword = "p" };

        Assert.Equal("No server provided", Assert.Throws<SdkException>(() => sdk.StartVpn(new StartVpnRequest { AccessToken = "token", Credentials = credentials, WaitConnected = true })).Message);
        var stop = sdk.StopVpn(new StopVpnRequest());

        Assert.Equal(ResponseResult.VPNInProcessOrAlreadyConnected, stop.Result);
        Assert.Equal("VPN is already disconnected.", stop.Message);
        InProcessService.Deinitialize();
    }
}
