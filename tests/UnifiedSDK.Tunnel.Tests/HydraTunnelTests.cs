using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Foundation.ExtProc.Hydra.ComTypes;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using UnifiedSDK.Tunnel.Properties;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public class HydraTunnelTests
{
    /// <summary>
    /// MelraDor.Launch refuses a hydra.exe that is not signed with the main module's certificate,
    /// which no file is here; the test plays what follows that check: a process stands for hydra.exe,
    /// registers hydra's tunnel manager in the Running Object Table, sets the ready event, and ends
    /// when told to quit. StartAsync goes on from there, StopAsync stops it.
    /// </summary>
    [Fact]
    public async Task HydraConnectsToTheConfiguredServerReportsItsTrafficAndSocketAndStopsOnQuit()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        using var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var reply = new byte[100];
        var serverDone = Task.Run(async () =>
        {
            using var client = await server.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var hello = new byte[16];
            await stream.ReadExactlyAsync(hello);
            await stream.WriteAsync(reply);
            // Hydra closes its connection when it quits.
            Assert.Equal(0, await stream.ReadAsync(new byte[1]));
            return client.Client.RemoteEndPoint;
        });
        var melrador = SdkProvider.GetRequiredService<MelraDor>();
        var states = new List<StateChangedEventArgs>();
        var connected = new TaskCompletionSource();
        var traffic = new TaskCompletionSource<TrafficCountersEventArgs>();
        var exited = new TaskCompletionSource();
        var sockets = new List<string>();
        var socketClosed = new TaskCompletionSource();
        melrador.StateChanged += (_, e) =>
        {
            lock (states) states.Add(e);
            if (e.State == OperationalState.TunnelConnected) connected.TrySetResult();
        };
        melrador.TrafficChanged += (_, e) => traffic.TrySetResult(e);
        melrador.SocketCreated += (_, e) => { lock (sockets) sockets.Add($"created {e.Value.ProtocolType}://{e.Value.LocalAddress}"); };
        melrador.SocketClosed += (_, e) => { lock (sockets) sockets.Add($"closed {e.Value.ProtocolType}://{e.Value.LocalAddress}"); socketClosed.TrySetResult(); };
        melrador.Exited += (_, _) => exited.TrySetResult();

        await StartAfterLaunchAsync(melrador, ((IPEndPoint)server.LocalEndpoint).Port);

        await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var adapterIndex = (int)melrador.NetworkDeviceInfo!.Value.VirtualAdapterIndex;
        var counters = await traffic.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((reply.Length, 16), (counters.Rx, counters.Tx));

        await melrador.StopAsync(0).WaitAsync(TimeSpan.FromSeconds(10));
        await exited.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var hydraSocket = await serverDone.WaitAsync(TimeSpan.FromSeconds(10));
        await socketClosed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        lock (sockets) Assert.Equal([$"created Tcp://{hydraSocket}", $"closed Tcp://{hydraSocket}"], sockets);
        Assert.Equal(
            [(OperationalState.TunnelConnecting, adapterIndex), (OperationalState.TunnelConnected, adapterIndex), (OperationalState.TunnelDisconnected, adapterIndex)],
            states.Select(e => (e.State, e.TunnelAdapterIndex)));
    }

    /// <summary>
    /// A start whose server refuses the connection: MelraDor reports the error once and, holding
    /// it, forwards no later state (the Disconnected of the quit).
    /// </summary>
    [Fact]
    public async Task AConnectionErrorIsReportedOnceAndEndsTheStates()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var closedPort = SdkSetup.FreePort();
        var melrador = SdkProvider.GetRequiredService<MelraDor>();
        var states = new List<OperationalState>();
        var errors = new List<OperationalError>();
        var failed = new TaskCompletionSource();
        var exited = new TaskCompletionSource();
        melrador.StateChanged += (_, e) => { lock (states) states.Add(e.State); };
        melrador.ErrorOccurred += (_, e) => { lock (errors) errors.Add(e.Error); failed.TrySetResult(); };
        melrador.Exited += (_, _) => exited.TrySetResult();

        await StartAfterLaunchAsync(melrador, closedPort);
        await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await melrador.StopAsync(0).WaitAsync(TimeSpan.FromSeconds(10));
        await exited.Task.WaitAsync(TimeSpan.FromSeconds(10));

        lock (states) Assert.Equal([OperationalState.TunnelConnecting], states);
        lock (errors) Assert.Equal([OperationalError.Connect], errors);
    }

    /// <summary>
    /// The launch itself: with hydra.exe and its libraries in place but not signed, StartAsync is
    /// refused by the signature check and starts no process.
    /// </summary>
    [Fact]
    public async Task StartRefusesAnUnsignedHydraBeforeStartingIt()
    {
        var config = SdkProvider.Configuration;
        config.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var workingFolder = config.WorkingFolder;
        config.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.CreateDirectory(config.HydraExeDirectory);
            foreach (var file in new[] { config.HydraExecutablePath, config.HydraMelradorLibraryPath, config.HydraWintunLibraryPath })
            {
                File.WriteAllText(file, "not signed");
            }
            var melrador = SdkProvider.GetRequiredService<MelraDor>();

            var refused = await Assert.ThrowsAsync<HydraException>(() => melrador.StartAsync(new HydraConfiguration(Resources.hydra), null, CancellationToken.None));

            Assert.IsType<SecurityException>(refused.InnerException);
            Assert.Null(melrador.Process);
        }
        finally
        {
            config.WorkingFolder = workingFolder;
        }
    }

    /// <summary>
    /// Starts MelraDor from what follows its launch of hydra.exe: a process stands for hydra.exe
    /// (killed when MelraDor reports it exiting), registers hydra's tunnel manager in the Running
    /// Object Table and sets the ready event; the configuration's server is 127.0.0.1 on the port.
    /// </summary>
    private static Task StartAfterLaunchAsync(MelraDor melrador, int port)
    {
        var config = new HydraConfiguration("""
            {"modules":{"tranceport":{"backend":{"pools":[{"port":PORT}]}}},
             "sd":{"routes":{"default":{"sections":[{"servers":[{"name":"de-1","ips":["127.0.0.1"]}]}]}}}}
            """.Replace("PORT", port.ToString()));
        var hydraId = 0;
        melrador.Exiting += (_, _) => Process.GetProcessById(hydraId).Kill();
        return melrador.StartAsync(() =>
        {
            var hydra = Process.Start("sleep", "60");
            hydraId = hydra.Id;
            var ready = new EventWaitHandle(false, EventResetMode.ManualReset);
            TunnelManager.Run($"hydra:{hydraId}");
            ready.Set();
            return new HydraProcessParameters("ready", ready, hydra, "hydra.exe");
        }, config, null, CancellationToken.None);
    }
}
