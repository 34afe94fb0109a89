using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Exceptions;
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

    /// <summary>
    /// A start refused the same way as the one before it is reported again, as that one was.
    /// IPsec is refused here before a tunnel exists (see IPsecTunnelTests); the backend stand-in
    /// answers the provider's internet check, so the refusal keeps its own error.
    /// </summary>
    [Fact]
    public async Task AStartRefusedLikeTheOneBeforeIsReportedAgain()
    {
        await using var backend = await SdkSetup.InitializeAsync();
        using var provider = ActivatorUtilities.CreateInstance<TunnelProvider>(SdkProvider.GetRequiredService<IServiceProvider>());
        var errors = new List<OperationalError>();
        var twice = new TaskCompletionSource();
        provider.NotificationProxy.ErrorOccurred += (_, e) =>
        {
            lock (errors)
            {
                errors.Add(e.Error);
                if (errors.Count == 2) twice.TrySetResult();
            }
        };

        await Assert.ThrowsAsync<TunnelException>(() => provider.StartTunnelAsync(new IPsecParameters(), CancellationToken.None));
        await Assert.ThrowsAsync<TunnelException>(() => provider.StartTunnelAsync(new IPsecParameters(), CancellationToken.None));

        await twice.Task.WaitAsync(TimeSpan.FromSeconds(10));
        lock (errors) Assert.Equal([OperationalError.PlatformNotSupported, OperationalError.PlatformNotSupported], errors);
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }

    private sealed class IPsecParameters : IStartTunnelParameters
    {
        public Protocol Protocol => Protocol.IPsec;

        public Credentials Credentials { get; } = new();

        public bool EnableKillSwitch => false;

        public bool EnablePreventIpLeak => false;

        public bool BlockLocalNetworks => false;

        public bool RouteViaVpnEnabled => false;

        public string AccessToken => string.Empty;
    }
}
