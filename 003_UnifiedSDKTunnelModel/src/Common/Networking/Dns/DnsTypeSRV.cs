/*
 * Service record: passes the native SRV type constant and owner name to the base record.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

using UnifiedSDK.Tunnel.Model.Interop;

internal sealed class DnsTypeSRV : DnsRecord
{
    /// <summary>
    /// The target host, priority, weight and port are stored unchanged and are read-only after
    /// construction.
    /// </summary>
    public DnsTypeSRV(string name, string nameTarget, int priority, int weight, int port)
        : base(UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_SRV, name)
    {
        this.NameTarget = nameTarget;
        this.Priority = priority;
        this.Weight = weight;
        this.Port = port;
    }

    public string NameTarget { get; }

    public int Priority { get; }

    public int Weight { get; }

    public int Port { get; }
}
