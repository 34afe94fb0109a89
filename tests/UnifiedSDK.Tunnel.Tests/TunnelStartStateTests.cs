using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class TunnelStartStateTests
{
    /// <summary>
    /// A provider that has started no tunnel (a new one, as after initialization) reads its state
    /// as no tunnel: Disconnected, no error, and no broken tunnel reported.
    /// </summary>
    [Fact]
    public void BeforeAnyStartTheStateIsDisconnectedWithoutAnError()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        using var provider = ActivatorUtilities.CreateInstance<TunnelProvider>(SdkProvider.GetRequiredService<IServiceProvider>());
        var errors = new List<OperationalError>();
        provider.NotificationProxy.ErrorOccurred += (_, e) => errors.Add(e.Error);

        var state = provider.GetTunnelState();

        Assert.Equal((OperationalState.TunnelDisconnected, OperationalError.None), (state.State, state.Error));
        Assert.Empty(errors);
    }
}
