// Stand-in for the WireGuard embeddable tunnel library's Adapter and Interface (wireguard.dll's
// adapter handle and its configuration query): the adapters the tunnel services bring up, kept in
// memory with their interface configuration and per-peer byte counters. An adapter opens only
// while the service that brought it up runs. Its device is the interface of this machine that
// carries the configuration's Address (chosen through the configuration the service was given);
// the peer counters are the bytes that device received and sent since the adapter came up.
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using UnifiedSDK.Tunnel.Model.Interop;
using static UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop.Win32;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

internal sealed class Adapter
{
    private const int ERROR_FILE_NOT_FOUND = 2;
    private static readonly Dictionary<string, Device> adapters = new(StringComparer.OrdinalIgnoreCase);
    private readonly Device device;

    public Adapter(string name)
    {
        Device? entry;
        lock (adapters)
        {
            if (!adapters.TryGetValue(name, out entry))
            {
                throw new Win32Exception(ERROR_FILE_NOT_FOUND);
            }
        }
        if (!IsRunning(entry.ServiceName))
        {
            lock (adapters) adapters.Remove(name);
            throw new Win32Exception(ERROR_FILE_NOT_FOUND);
        }
        device = entry!;
    }

    /// <summary>
    /// The device's traffic since the adapter came up; one device cannot tell the peers' traffic
    /// apart, so the first peer carries it.
    /// </summary>
    public Interface GetConfiguration()
    {
        var peers = Enumerable.Range(0, device.Peers).Select(_ => new Peer()).ToArray();
        if (peers.Length > 0 && device.Interface?.GetIPStatistics() is { } statistics)
        {
            peers[0].RxBytes = (ulong)(statistics.BytesReceived - device.ReceivedAtStart);
            peers[0].TxBytes = (ulong)(statistics.BytesSent - device.SentAtStart);
        }
        return new Interface { Peers = peers };
    }

    /// <summary>
    /// The tunnel service brings the adapter named after its configuration file up.
    /// </summary>
    internal static void Create(string name, string serviceName, string configuration)
    {
        var lines = configuration.Split('\n').Select(line => line.Trim()).ToList();
        var peers = lines.Count(line => line.Equals("[Peer]", StringComparison.OrdinalIgnoreCase));
        var address = lines.Where(line => line.StartsWith("Address", StringComparison.OrdinalIgnoreCase) && line.Contains('='))
            .Select(line => line.Split('=')[1].Split(',')[0].Split('/')[0].Trim()).FirstOrDefault();
        var device = IPAddress.TryParse(address, out var ip)
            ? NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ip)))
            : null;
        var statistics = device?.GetIPStatistics();
        lock (adapters)
        {
            adapters[name] = new Device(serviceName, device, peers, statistics?.BytesReceived ?? 0, statistics?.BytesSent ?? 0);
        }
    }

    private sealed record Device(string ServiceName, NetworkInterface? Interface, int Peers, long ReceivedAtStart, long SentAtStart);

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
