/*
 * Holds optional settings for a network adapter: addresses, mask, DNS server, name and DHCP flag.
 * Every value is nullable, so any may be left unset.
 */
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public class AdapterConfiguration
    {
        public IPAddress? LocalAddress { get; set; }

        public IPAddress? RemoteAddress { get; set; }

        public IPAddress? NetworkMask { get; set; }

        public IPAddress? DefaultDnsAddress { get; set; }

        public string? AdapterName { get; set; }

        public bool? UseDhcp { get; set; }
    }
}
