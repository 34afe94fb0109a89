/*
 * Holds one DNS question: a domain name with its record type and class.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client
{
    internal sealed class DnsQuestion
    {
        internal string Name { get; set; }
        internal RecordType Type { get; set; }
        internal RecordClass Class { get; set; }
    }
}
