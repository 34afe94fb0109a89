/*
 * Wraps an IPNetwork2 value behind internal members. It builds a network from a numeric address,
 * and exposes its family, network address, address count, subnets and netmask conversions.
 */
extern alias IPNetwork2Lib;

using System.Net;
using System.Net.Sockets;
using System.Numerics;
using UnifiedSDK.Tunnel.Model.Common.Networking.Ip;
using UnifiedSDK.Tunnel.Model.Extensions;
using IPNetwork2 = IPNetwork2Lib::System.Net.IPNetwork2;
using IPNetworkCollection = IPNetwork2Lib::System.Net.IPNetworkCollection;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.IP;

/// <summary>
/// An IP network (address and CIDR), over IPNetwork2.
/// </summary>
internal sealed class IPAddressNetwork
{
    private readonly IPNetwork2 network;

    /// <summary>
    /// The BigInteger is turned into an address of the given family, and the network is then built
    /// with the CIDR.
    /// </summary>
    internal IPAddressNetwork(BigInteger ipAddress, AddressFamily family, byte cidr)
        : this(new IPNetwork2(ipAddress.ToIPAddress(family), cidr))
    {
    }

    private IPAddressNetwork(IPNetwork2 network)
    {
        this.network = network;
    }

    internal AddressFamily AddressFamily => network.AddressFamily;

    internal IPAddress NetworkIpAddress => network.Network;

    internal BigInteger Total => network.Total;

    internal static bool TryToCidr(IPAddress netmask, out byte? cidr)
    {
        bool parsed = IPNetwork2.TryToCidr(netmask, out byte value);
        // On failure cidr is null rather than zero, so a failed parse is not read as /0.
        cidr = parsed ? value : null;
        return parsed;
    }

    internal static bool TryToNetMask(byte cidr, AddressFamily family, out IPAddress? netmask)
    {
        return IPNetwork2.TryToNetmask(cidr, family, out netmask);
    }

    internal IPAddressCollection ListIPAddress(FilterEnum filter) => new(this, filter);

    /// <summary>
    /// The returned Subnets owns the collection and must be disposed.
    /// </summary>
    internal Subnets Subnet(byte cidr) => new(network.Subnet(cidr));

    /// <summary>
    /// The subnets of a network, read by index.
    /// </summary>
    internal sealed class Subnets : IDisposable
    {
        private readonly IPNetworkCollection collection;

        internal Subnets(IPNetworkCollection collection)
        {
            this.collection = collection;
        }

        /// <summary>
        /// Each read wraps the indexed subnet in a new object; nothing is cached.
        /// </summary>
        internal IPAddressNetwork this[BigInteger index] => new(collection[index]);

        public void Dispose() => collection.Dispose();
    }
}
