/*
 * Mail exchanger record: passes the native MX type constant and owner name to the base record, and
 * adds an exchange host and preference.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

using UnifiedSDK.Tunnel.Model.Interop;

internal sealed class DnsTypeMX : DnsRecord
{
    internal DnsTypeMX(string name, string nameExchange, int preference)
        : base(UnsafeNativeMethods.DnsRecordTypes.DNS_TYPE_MX, name)
    {
        this.NameExchange = nameExchange;
        this.Preference = preference;
    }

    internal string NameExchange { get; }

    internal int Preference { get; }
}
