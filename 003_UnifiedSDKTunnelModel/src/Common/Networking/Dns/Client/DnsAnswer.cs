/*
 * Mutable holder for one DNS answer: owner name, record type, class, time to live and an optional
 * IP address.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client;

using System.Net;

internal sealed class DnsAnswer
{
    internal string? Name { get; set; }

    internal RecordType Type { get; set; }

    internal RecordClass Class { get; set; }

    internal TimeSpan TTL { get; set; }

    internal IPAddress? Address { get; set; }
}
