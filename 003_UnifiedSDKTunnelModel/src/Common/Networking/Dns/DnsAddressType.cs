using System.Net;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

/// <summary>
///     IP address DNS records, DNS_TYPE_A and DNS_TYPE_AAAA.
/// </summary>
internal sealed class DnsAddressType : DnsRecord
{
    internal DnsAddressType(UnsafeNativeMethods.DnsRecordTypes type, string name, IPAddress address)
        : base(type, name)
    {
        // Only A and AAAA records carry an address. Any other type throws, so a built instance
        // always has its Address assigned.
        switch (type)
        {
            case UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_A:
            case UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_AAAA:
                Address = address;
                break;
            default:
                throw new ArgumentException("Only DNS_TYPE_A and DNS_TYPE_AAAA are supported", nameof(type));
        }
    }

    /// <summary>
    ///     The IP address of this record.
    /// </summary>
    internal IPAddress Address { get; }
}
