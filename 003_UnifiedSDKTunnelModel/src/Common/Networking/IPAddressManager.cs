/*
 * Picks an IPv4 local and remote address pair for a network interface so that neither address
 * collides with one already in use on the machine. GetOccupiedIpAddresses takes a fresh snapshot
 * of the occupied set on every call. If the suggestion is free it is returned unchanged; otherwise
 * the search widens the network around the suggested local address step by step, and Parse builds
 * each candidate network.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.Networking.Ip;
using UnifiedSDK.Tunnel.Model.Common.Networking.IP;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using IPAddressCollection = UnifiedSDK.Tunnel.Model.Common.Networking.Ip.IPAddressCollection;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    internal static class IPAddressManager
    {
        /// <summary>
        /// Only IPv4 addresses are counted as occupied. The result is the suggestion itself, a new
        /// static configuration, or NetworkInterfaceConfiguration.Undefined when no free pair
        /// exists.
        /// </summary>
        internal static NetworkInterfaceConfiguration CheckIfNeedToGetAvailableNetworkInterfaceConfiguration(NetworkInterfaceConfiguration suggestionNetworkInterfaceConfiguration)
        {
            ImmutableHashSet<IPAddress> occupiedIpAddresses = GetOccupiedIpAddresses(AddressFamily.InterNetwork, null);
            if (!occupiedIpAddresses.Contains(suggestionNetworkInterfaceConfiguration.LocalAddress) &&
                !occupiedIpAddresses.Contains(suggestionNetworkInterfaceConfiguration.RemoteAddress))
            {
                return suggestionNetworkInterfaceConfiguration;
            }

            // Turns the suggested prefix length into an address form, and TryToCidr turns it back
            // into the prefix length that starts the search below.
            IPAddress networkAddress = SubnetMaskConverter.GetSubnetIPAddressFromPrefixLength(
                    suggestionNetworkInterfaceConfiguration.LocalAddress.AddressFamily,
                    suggestionNetworkInterfaceConfiguration.PrefixLength);

            if (IPAddressNetwork.TryToCidr(networkAddress, out byte? mask) && mask != null)
            {
                // Each pass lowers the prefix length by one, which doubles the candidate network
                // around the local address, until TryToNetMask rejects the length. For example, a
                // /30 without two free addresses is retried as /29, then as /28.
                for (byte i = mask.Value; IPAddressNetwork.TryToNetMask(i, AddressFamily.InterNetwork, out IPAddress? netMask); i--)
                {
                    if (Parse(suggestionNetworkInterfaceConfiguration.LocalAddress, netMask) is { } detectedNetwork && netMask != null)
                    {
                        using IPAddressCollection addresses = detectedNetwork.ListIPAddress(FilterEnum.Usable);
                        // Copies the usable addresses before the collection is disposed, then
                        // removes every occupied one so that only free candidates remain.
                        HashSet<IPAddress> localAddress = [.. addresses];
                        localAddress.ExceptWith(occupiedIpAddresses);

                        // Two distinct free addresses are needed. The last one the set enumerates
                        // becomes the remote end and is removed, so a different address is left to
                        // take as local. With only one free address, the loop moves on to a wider
                        // network.
                        if (localAddress.LastOrDefault() is { } remoteAddress)
                        {
                            _ = localAddress.Remove(remoteAddress);
                            if (localAddress.FirstOrDefault() is { } localIpAddress)
                            {
                                return new NetworkInterfaceConfiguration()
                                {
                                    LocalAddress = localIpAddress,
                                    RemoteAddress = remoteAddress,
                                    PrefixLength = SubnetMaskConverter.CountPrefixLength(netMask.GetAddressBytes()),
                                    UseDhcp = false,
                                };
                            }
                        }
                    }
                }
            }

            return NetworkInterfaceConfiguration.Undefined;
        }

        /// <summary>
        /// Collects unicast, gateway and DHCP server addresses of the given family from every
        /// non-loopback interface, skipping loopback and unspecified addresses. For an excluded
        /// interface only its unicast addresses are skipped; its gateways and DHCP servers still
        /// count.
        /// </summary>
        private static ImmutableHashSet<IPAddress> GetOccupiedIpAddresses(AddressFamily addressFamily, NetworkInterfaceIndex? excludedIndex)
        {
            HashSet<IPAddress> result = [];

            IEnumerable<NetworkInterface> networkInterfaces = NetworkInterfaceCatalog.GetAllNetworkInterfaces().Where(x => !x.IsLoopback());
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (excludedIndex is null || !networkInterface.Match(excludedIndex.Value))
                {
                    IEnumerable<UnicastIPAddressInformation> unicastIPAddresses = networkInterface.GetIpAddresses();
                    foreach (UnicastIPAddressInformation unicastIPAddress in unicastIPAddresses)
                    {
                        IPAddress ipAddress = unicastIPAddress.Address;
                        if (ipAddress.Match(addressFamily) && !ipAddress.IsLoopback() && !ipAddress.IsAny())
                        {
                            _ = result.Add(ipAddress);
                        }
                    }
                }

                IEnumerable<GatewayIPAddressInformation> gatewayAddresses = networkInterface.GetGatewayAddresses();
                foreach (GatewayIPAddressInformation gatewayAddress in gatewayAddresses)
                {
                    IPAddress ipAddress = gatewayAddress.Address;
                    if (ipAddress.Match(addressFamily) && !ipAddress.IsLoopback() && !ipAddress.IsAny())
                    {
                        _ = result.Add(ipAddress);
                    }
                }

                IEnumerable<IPAddress> dhcpServerAddresses = networkInterface.GetDhcpServerAddresses();
                foreach (IPAddress ipAddress in dhcpServerAddresses)
                {
                    if (ipAddress.Match(addressFamily) && !ipAddress.IsLoopback() && !ipAddress.IsAny())
                    {
                        _ = result.Add(ipAddress);
                    }
                }
            }

            return result.ToImmutableHashSet();
        }

        /// <summary>
        /// Returns null when either argument is null or the mask cannot be turned into a prefix
        /// length. Otherwise it builds the network from the address value, its family and that
        /// length.
        /// </summary>
        private static IPAddressNetwork Parse(IPAddress networkAddress, IPAddress netMask)
        {
            return networkAddress == null || netMask == null
                ? null
                : IPAddressNetwork.TryToCidr(netMask, out byte? mask) && mask != null
                    ? new IPAddressNetwork(networkAddress.ToBigInteger(), networkAddress.AddressFamily, mask.Value)
                    : null;
        }
    }
}
