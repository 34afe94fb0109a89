/*
 * Pairs a queried domain with its resolved IP address, which may be null when none is given.
 */
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

internal sealed class DnsAnswer
{
    public DnsAnswer(string domain, IPAddress? address)
    {
        Domain = domain;
        Address = address;
    }

    public string Domain { get; }
    public IPAddress? Address { get; }
}
