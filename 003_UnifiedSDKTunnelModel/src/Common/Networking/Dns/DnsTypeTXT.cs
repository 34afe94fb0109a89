/*
 * Text record: passes the native TXT type constant and owner name to the base record, keeping one
 * string value.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

using UnifiedSDK.Tunnel.Model.Interop;

internal sealed class DnsTypeTXT : DnsRecord
{
    public DnsTypeTXT(string name, string value)
        : base(UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_TXT, name)
    {
        this.Value = value;
    }

    public string Value { get; }
}
