using System.Net;
using System.Net.Sockets;
using Backend.Stub;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

namespace UnifiedSDK.Tunnel.Tests;

internal static class SdkSetup
{
    /// <summary>
    /// What SdkProvider.Initialize sets up for the firewall (its code-signing check cannot pass here):
    /// the firewall and the NetFilter driver, enabled.
    /// </summary>
    internal static Firewall EnableFirewallAndNetFilter()
    {
        var configuration = SdkProvider.Configuration;
        configuration.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(configuration.NetFilterApi64Directory);
        File.WriteAllBytes(configuration.NFApiPath, []);
        NetFilterDriver.Register("netfilter2");
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        SdkProvider.NetFilterSdkProvider.EnableNetFilter("netfilter2");
        return firewall;
    }

    /// <summary>
    /// The steps of SdkProvider.Initialize after its code-signing check, with the
    /// backend stand-in (started on a free port) as the backend; the caller sets IsInitialized back.
    /// </summary>
    internal static async Task<BackendStub> InitializeAsync()
    {
        var port = FreePort();
        var backend = await BackendStub.StartAsync(port, Path.Combine(AppContext.BaseDirectory, "backend-data.json"));
        Initialize(new Uri($"http://127.0.0.1:{port}/"));
        return backend;
    }

    /// <summary>
    /// A port of 127.0.0.1 that nothing listens on now.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The steps of SdkProvider.Initialize after its code-signing check, with the given backend.
    /// </summary>
    internal static void Initialize(Uri backendUri)
    {
        SdkProvider.BackendProvider.Initialize(backendUri);
        EnableFirewallAndNetFilter().DisableFeatureModules();
        foreach (var (name, value) in new (string, object)[] { ("AppVersion", new Version(1, 0, 0)), ("CarrierId", "sample_carrier"), ("DeviceId", "device-1") })
            typeof(SdkProvider).GetProperty(name)!.SetValue(null, value);
        SdkProvider.ConfigurationProvider.Initialize();
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, true);
    }
}
