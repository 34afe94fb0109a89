using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

/// <summary>
///     This is the base class for all DNS records.
/// </summary>
internal abstract class DnsRecord
{
    /// <summary>
    /// Stores the type without checking it. Each subclass constructor throws on any type it does
    /// not accept.
    /// </summary>
    internal DnsRecord(UnsafeNativeMethods.DnsRecordTypes type, string name)
    {
        Type = type;
        Name = name;
    }

    /// <summary>
    ///     The dns record type of this record, for example <see cref="UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_A"/> or
    ///     <see cref="UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_CNAME"/>
    /// </summary>
    internal UnsafeNativeMethods.DnsRecordTypes Type { get; }

    /// <summary>
    ///     The name of this record
    /// </summary>
    internal string Name { get; }
}
