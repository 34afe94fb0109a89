using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Service.Model.RPC.Controllers;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Tests;
using Xunit;
using TunnelStateChangedEventArgs = UnifiedSDK.Tunnel.Model.Common.StateChangedEventArgs;

namespace UnifiedSDK.Service.Tests;

/// <summary>
/// The tests that initialize SdkProvider in this process; they share its one service host.
/// </summary>
[CollectionDefinition("SdkProvider")]
public sealed class SdkProviderCollection : ICollectionFixture<InProcessService>;

/// <summary>
/// The service configured with -configure and run with -run in this process (a process holds one),
/// so that the steps of Vpn.Initialize after SdkProvider's code-signing check (which refuses here)
/// are done where the service runs. It is never stopped: the worker's stop ends its process 30 s later.
/// </summary>
public sealed class InProcessService
{
    public readonly string DataDir = Directory.CreateTempSubdirectory("svc").FullName;
    public readonly string CommandPipe = "Cmd" + Guid.NewGuid().ToString("N");
    public readonly string EventPipe = "Evt" + Guid.NewGuid().ToString("N");
    private readonly IServiceProvider services;

    public InProcessService()
    {
        var configFile = Path.Combine(DataDir, "UnifiedSDK.config");
        Assert.Equal(0, ServiceProgram.Run("-configure", configFile, "-d", DataDir, "-ll", "Debug", "-c", CommandPipe, "-e", EventPipe).ExitCode);
        // The service's host, taken from the hosting diagnostics as it is built.
        var built = new TaskCompletionSource<IHost>();
        using var listeners = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "Microsoft.Extensions.Hosting")
                listener.Subscribe(new Observer<KeyValuePair<string, object?>>(e =>
                {
                    if (e.Value is IHost host && host.Services.GetRequiredService<IServiceProviderIsService>().IsService(typeof(VpnController)))
                        built.TrySetResult(host);
                }));
        }));
        new Thread(() => Program.Main(["-run", configFile])) { IsBackground = true }.Start();
        services = built.Task.WaitAsync(TimeSpan.FromSeconds(60)).Result.Services;
        ServiceProgram.WaitUntilAnswering(CommandPipe, EventPipe);
    }

    public SDK CreateSdk() => new(PipeOptions.CreateWithFixedNaming(CommandPipe, EventPipe));

    /// <summary>
    /// The client's Vpn.Initialize (the service sets the events it sends, then the code-signing
    /// check refuses), then what follows the check: the rest of SdkProvider.Initialize and the Vpn
    /// controller's subscription to the tunnel states. SdkProvider is shared with the other tests of
    /// this process that initialize it, so they run in one collection.
    /// </summary>
    public void Initialize(SDK sdk, Uri backendUri)
    {
        var request = new InitializeRequest { BaseUri = backendUri.ToString(), AppVersion = "1.0", CarrierId = "sample_carrier", DeviceId = "device-1" };
        Assert.Throws<SdkException>(() => sdk.Initialize(request));
        SdkSetup.Initialize(backendUri);
        // A new backend: the configurations and configuration token of an earlier test's are dropped.
        SdkProvider.ConfigurationProvider.ResetConfigs();
        var vpn = services.GetRequiredService<VpnController>();
        SdkProvider.Notifications.StateChanged += (EventHandler<TunnelStateChangedEventArgs>)Delegate.CreateDelegate(
            typeof(EventHandler<TunnelStateChangedEventArgs>), vpn, typeof(VpnController).GetMethod("StateChanged", BindingFlags.Instance | BindingFlags.NonPublic)!);
    }

    /// <summary>
    /// Leaves SdkProvider as the next test's Initialize expects it: NetFilter off, not initialized.
    /// </summary>
    public static void Deinitialize()
    {
        SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }

    private sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnCompleted() { }

        public void OnError(Exception error) { }

        public void OnNext(T value) => next(value);
    }
}
