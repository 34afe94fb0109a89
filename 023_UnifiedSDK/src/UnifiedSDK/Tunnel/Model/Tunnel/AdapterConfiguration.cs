/*
 * Plain settable holder for a network adapter's addresses, mask, DNS server, name and DHCP choice.
 */
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public class AdapterConfiguration
    {
        public IPAddress LocalAddress { get; set; }

        public IPAddress RemoteAddress { get; set; }

        public IPAddress NetworkMask { get; set; }

        public IPAddress DefaultDnsAddress { get; set; }

        public string AdapterName { get; set; }

        /// <summary>
        /// Nullable, so null can mean the choice was not set.
        /// </summary>
        public bool? UseDhcp { get; set; }
    }
}
