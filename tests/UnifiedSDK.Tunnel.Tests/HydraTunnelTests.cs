using Foundation.ExtProc.Hydra.ComTypes;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public class HydraTunnelTests
{
    /// <summary>
    /// MelraDor.StartAsync refuses a hydra.exe that is not signed with the main module's certificate,
    /// which no file is here; the test takes hydra's tunnel manager from the Running Object Table as
    /// StartAsync does, hands it what InitializeHost hands it, and follows MelraDor's controller.
    /// </summary>
    [Fact]
    public async Task HydraReportsConnectingThenConnectedAndStopsOnQuit()
    {
        var melrador = SdkProvider.GetRequiredService<MelraDor>();
        var states = new List<OperationalState>();
        var connected = new TaskCompletionSource();
        var exiting = new TaskCompletionSource<int>();
        melrador.StateChanged += (_, e) =>
        {
            states.Add(e.State);
            if (e.State == OperationalState.TunnelConnected) connected.TrySetResult();
        };
        melrador.Exiting += (_, e) => exiting.TrySetResult(e.ExitCode);

        TunnelManager.Run($"hydra:{Environment.ProcessId}");
        var hydra = (ITunnelManager)OleAutomation.GetRunningObject($"hydra:{Environment.ProcessId}");
        hydra.AssignController(melrador);
        hydra.AssignConfiguration("""{"sd":{"routes":{"default":{"sections":[{"servers":[{"name":"de-1","ips":["127.0.0.1"]}]}]}}}}""");
        hydra.AssignInterfaceConfiguration("10.254.0.2", "10.254.0.1", "255.255.255.0");
        hydra.InitNetworkDevice(NetDeviceType.WinTun, ["wintun"]);
        hydra.Start();
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        hydra.Quit(0);

        Assert.Equal(0, await exiting.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal([OperationalState.TunnelConnecting, OperationalState.TunnelConnected, OperationalState.TunnelDisconnected], states);
    }
}
