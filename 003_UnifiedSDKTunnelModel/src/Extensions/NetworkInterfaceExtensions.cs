/*
 * Wraps NetworkInterface queries used to classify adapters and to resolve their native index.
 * Status and type checks read properties directly. Each address and per-protocol getter goes
 * through GetIPProperties. The Try variants call Supports for IPv4 or IPv6 before asking for that
 * protocol's properties. Index resolution prefers the IPv4 index and falls back to IPv6, and Match
 * builds on TryGetIndex, so an interface with neither protocol never matches.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class NetworkInterfaceExtensions
    {
        // Reference: https://github.com/OpenVPN/openvpn-gui/issues/533, https://forums.openvpn.net/viewtopic.php?f=16&t=28120&start=30#p97593
        private const NetworkInterfaceType OpenVpnProprietaryVirtual = (NetworkInterfaceType)53;

        internal static bool IsUp(this NetworkInterface networkInterface)
        {
            return networkInterface.OperationalStatus == OperationalStatus.Up;
        }

        internal static bool IsLoopback(this NetworkInterface networkInterface)
        {
            return networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback;
        }

        internal static bool IsTunnel(this NetworkInterface networkInterface)
        {
            return IsTunnel(networkInterface.NetworkInterfaceType, networkInterface.Description);
        }

        /// <summary>
        /// This static form lets callers that only hold a type and a description apply the same
        /// test. The description check is a case-insensitive substring match, so a description such
        /// as "My tap adapter" counts whatever the type is. Contains is called on description, so
        /// it must not be null.
        /// </summary>
        internal static bool IsTunnel(NetworkInterfaceType type, string description)
        {
            return type == NetworkInterfaceType.Ppp ||
                   type == NetworkInterfaceType.Tunnel ||
                   type == OpenVpnProprietaryVirtual ||
                   description.Contains("TAP", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each of these getters calls GetIPProperties again. A caller that needs several
        /// collections can call GetIPProperties once itself.
        /// </summary>
        internal static IEnumerable<UnicastIPAddressInformation> GetIpAddresses(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().UnicastAddresses;
        }

        internal static IEnumerable<GatewayIPAddressInformation> GetGatewayAddresses(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().GatewayAddresses;
        }

        internal static IEnumerable<IPAddress> GetDnsAddresses(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().DnsAddresses;
        }

        internal static IEnumerable<IPAddress> GetDhcpServerAddresses(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().DhcpServerAddresses;
        }

        /// <summary>
        /// Unlike TryGetIPv4Properties, this does not check Supports first. Use the Try form when
        /// the interface may lack IPv4.
        /// </summary>
        internal static IPv4InterfaceProperties GetIPv4Properties(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().GetIPv4Properties();
        }

        internal static bool TryGetIPv4Properties(this NetworkInterface networkInterface, out IPv4InterfaceProperties properties)
        {
            // The out value stays null whenever the method returns false.
            properties = null;

            if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
            {
                properties = networkInterface.GetIPv4Properties();

                return true;
            }

            return false;
        }

        internal static IPv6InterfaceProperties GetIPv6Properties(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().GetIPv6Properties();
        }

        internal static bool TryGetIPv6Properties(this NetworkInterface networkInterface, out IPv6InterfaceProperties properties)
        {
            properties = null;

            if (networkInterface.Supports(NetworkInterfaceComponent.IPv6))
            {
                properties = networkInterface.GetIPv6Properties();

                return true;
            }

            return false;
        }

        internal static bool TryGetIndex(this NetworkInterface networkInterface, out NetworkInterfaceIndex index)
        {
            // On failure the out value is int.MaxValue cast to the index type, not the
            // NetworkInterfaceIndex.Unknown that GetIndex returns, so callers should rely on the
            // returned bool.
            index = (NetworkInterfaceIndex)int.MaxValue;

            // IPv4 is asked first. For a dual-stack interface the IPv4 Index is returned and the
            // IPv6 Index is never read.
            if (networkInterface.TryGetIPv4Properties(out IPv4InterfaceProperties ipv4Properties))
            {
                index = (NetworkInterfaceIndex)ipv4Properties.Index;

                return true;
            }

            if (networkInterface.TryGetIPv6Properties(out IPv6InterfaceProperties ipv6Properties))
            {
                index = (NetworkInterfaceIndex)ipv6Properties.Index;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same lookup order as TryGetIndex, but returns NetworkInterfaceIndex.Unknown
        /// instead of a flag when neither protocol is supported.
        /// </summary>
        internal static NetworkInterfaceIndex GetIndex(this NetworkInterface networkInterface)
        {
            if (networkInterface.TryGetIPv4Properties(out IPv4InterfaceProperties ipv4Properties))
            {
                return (NetworkInterfaceIndex)ipv4Properties.Index;
            }

            if (networkInterface.TryGetIPv6Properties(out IPv6InterfaceProperties ipv6Properties))
            {
                return (NetworkInterfaceIndex)ipv6Properties.Index;
            }

            return NetworkInterfaceIndex.Unknown;
        }

        /// <summary>
        /// Returns false when the interface supports neither IPv4 nor IPv6, whatever index is
        /// passed. Otherwise it compares the resolved index for equality.
        /// </summary>
        internal static bool Match(this NetworkInterface networkInterface, NetworkInterfaceIndex index)
        {
            return networkInterface.TryGetIndex(out NetworkInterfaceIndex nativeIndex)
                   && nativeIndex == (NetworkInterfaceIndex)index;
        }
    }
}
