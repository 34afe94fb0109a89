using System.Reflection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class TunnelResetTests
{
    /// <summary>
    /// ResetState, the first step of every start, runs the Disconnected handling of a tunnel that was
    /// up: it cleans the adapters the crash storage recorded.
    /// </summary>
    [Fact]
    public void ResetStateAfterAConnectedTunnelRunsTheDisconnectedCleanup()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        typeof(TunnelProvider).GetField("lastState", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, OperationalState.TunnelConnected);

        tunnelProvider.ResetState();

        Assert.Equal(OperationalState.TunnelDisconnected, tunnelProvider.NotificationProxy.TunnelState);
    }
}
