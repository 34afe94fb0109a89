/*
 * Predicates on IP addresses that return false for null wherever a null-conditional is used. They
 * check for the unspecified address, the address family, and loopback.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class NetworkInformationExtensions
    {
        /// <summary>
        /// Checks if the address holds Any address
        /// </summary>
        /// <param name="addressInfo">UnicastIPAddressInformation to check for.</param>
        /// <returns>Is any address</returns>
        internal static bool IsAny(this UnicastIPAddressInformation addressInfo)
        {
            // A null info yields a null address, and Equals(null, Any) is false, so the result is
            // false.
            IPAddress address = addressInfo?.Address;
            return Equals(address, IPAddress.Any) || Equals(address, IPAddress.IPv6Any);
        }

        internal static bool IsAny(this IPAddress address)
        {
            return Equals(address, IPAddress.Any) || Equals(address, IPAddress.IPv6Any);
        }

        internal static bool IsIpV4(this IPAddress address)
        {
            // A null address compares as null against the family and gives false.
            return address?.AddressFamily == AddressFamily.InterNetwork;
        }

        internal static bool IsIpV6(this IPAddress address)
        {
            return address?.AddressFamily == AddressFamily.InterNetworkV6;
        }

        internal static bool IsLoopback(this IPAddress address)
        {
            // Unlike the other helpers, this passes null straight to IPAddress.IsLoopback, which
            // throws ArgumentNullException.
            return IPAddress.IsLoopback(address);
        }

        internal static bool Match(this IPAddress address, AddressFamily addressFamily)
        {
            // This is the general form of IsIpV4 and IsIpV6 for any family.
            return address?.AddressFamily == addressFamily;
        }
    }
}
