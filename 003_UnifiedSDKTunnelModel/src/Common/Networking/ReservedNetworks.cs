/*
 * Lists reserved IPv4 and IPv6 ranges and offers extension methods that test whether an address or
 * a whole network falls inside one of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    /// <summary>
    /// Networks that are never a remote host: this-network, loopback, link-local, broadcast and multicast.
    /// </summary>
    internal static class ReservedNetworks
    {
        /// <summary>
        /// Must stay above Networks: static initializers run in text order, and Networks spreads
        /// this list, which would still be null if it came later.
        /// </summary>
        internal static readonly IReadOnlyList<IPNetworkPrefix> MulticastNetworks =
        [
            IPNetworkPrefix.Parse("224.0.0.0/4"),
            IPNetworkPrefix.Parse("ff00::/8"),
        ];

        internal static readonly IReadOnlyList<IPNetworkPrefix> Networks =
        [
            IPNetworkPrefix.Parse("0.0.0.0/8"),
            IPNetworkPrefix.Parse("127.0.0.0/8"),
            IPNetworkPrefix.Parse("169.254.0.0/16"),
            IPNetworkPrefix.Parse("255.255.255.255/32"),
            IPNetworkPrefix.Parse("::/128"),
            IPNetworkPrefix.Parse("::1/128"),
            IPNetworkPrefix.Parse("fe80::/10"),
            .. MulticastNetworks,
        ];

        internal static bool IsReserved(this IPAddress address)
        {
            return Networks.Any(network => network.AddressFamily == address.AddressFamily && network.Contains(address));
        }

        /// <summary>
        /// A network is reserved when it lies inside a reserved network.
        /// </summary>
        internal static bool IsReserved(this IPNetworkPrefix networkPrefix)
        {
            return networkPrefix != IPNetworkPrefix.Invalid
                && Networks.Any(network => network.AddressFamily == networkPrefix.AddressFamily
                    && network.PrefixLength <= networkPrefix.PrefixLength
                    && network.Contains(networkPrefix.Prefix));
        }
    }
}
