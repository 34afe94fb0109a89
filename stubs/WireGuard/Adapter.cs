// Stand-in for the WireGuard embeddable tunnel library's Adapter and Interface (wireguard.dll's
// adapter handle and its configuration query): the adapters the tunnel services bring up, kept in
// memory with their interface configuration and per-peer byte counters. An adapter opens only
// while the service that brought it up runs.
using System.ComponentModel;
using UnifiedSDK.Tunnel.Model.Interop;
using static UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop.Win32;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

internal sealed class Adapter
{
    private const int ERROR_FILE_NOT_FOUND = 2;
    private static readonly Dictionary<string, (string serviceName, Interface configuration)> adapters = new(StringComparer.OrdinalIgnoreCase);
    private readonly Interface configuration;

    public Adapter(string name)
    {
        (string serviceName, Interface configuration) entry;
        lock (adapters)
        {
            if (!adapters.TryGetValue(name, out entry))
            {
                throw new Win32Exception(ERROR_FILE_NOT_FOUND);
            }
        }
        if (!IsRunning(entry.serviceName))
        {
            lock (adapters) adapters.Remove(name);
            throw new Win32Exception(ERROR_FILE_NOT_FOUND);
        }
        configuration = entry.configuration;
    }

    public Interface GetConfiguration() => configuration;

    /// <summary>
    /// The tunnel service brings the adapter named after its configuration file up.
    /// </summary>
    internal static void Create(string name, string serviceName, string configuration)
    {
        var peers = configuration.Split('\n').Count(line => line.Trim().Equals("[Peer]", StringComparison.OrdinalIgnoreCase));
        lock (adapters)
        {
            adapters[name] = (serviceName, new Interface { Peers = Enumerable.Range(0, peers).Select(_ => new Peer()).ToArray() });
        }
    }

    private static bool IsRunning(string serviceName)
    {
        var scm = UnsafeNativeMethods.OpenSCManager(null, null, ScmAccessRights.AllAccess);
        if (scm == IntPtr.Zero)
            return false;
        try
        {
            var service = UnsafeNativeMethods.OpenService(scm, serviceName, ServiceAccessRights.AllAccess);
            if (service == IntPtr.Zero)
                return false;
            try
            {
                var status = new ServiceStatus();
                return UnsafeNativeMethods.QueryServiceStatus(service, ref status) && status.DWCurrentState == ServiceState.Running;
            }
            finally
            {
                UnsafeNativeMethods.CloseServiceHandle(service);
            }
        }
        finally
        {
            UnsafeNativeMethods.CloseServiceHandle(scm);
        }
    }
}

internal sealed class Interface
{
    public Peer[]? Peers { get; set; }
}

internal sealed class Peer
{
    public ulong RxBytes { get; set; }

    public ulong TxBytes { get; set; }
}
