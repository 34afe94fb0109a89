using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

/// <summary>
///     Host name DNS records, DNS_TYPE_NS, DNS_TYPE_PTR and DNS_TYPE_CNAME.
/// </summary>
internal sealed class DnsHostNameType : DnsRecord
{
    internal DnsHostNameType(UnsafeNativeMethods.DnsRecordTypes type, string name, string hostName)
        : base(type, name)
    {
        // Only NS, PTR and CNAME records name another host. Any other type throws before HostName
        // is assigned.
        switch (type)
        {
            case UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_NS:
            case UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_PTR:
            case UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_CNAME:
                break;
            default:
                throw new ArgumentException("Only DNS_TYPE_NS, DNS_TYPE_PTR and DNS_TYPE_CNAME are supported",
                    nameof(type));
        }

        HostName = hostName;
    }

    /// <summary>
    ///     The host name of this record.
    /// </summary>
    internal string HostName { get; }
}
