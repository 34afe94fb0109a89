using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Extensions;
using static UnifiedSDK.Tunnel.Model.Interop.UnsafeNativeMethods;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    /// <summary>
    /// Represent network in certain subnet.
    /// </summary>
    [Serializable]
    internal readonly struct IPNetworkPrefix : IEquatable<IPNetworkPrefix>
    {
        /// <summary>
        /// Same as default(IPNetworkPrefix): null Prefix, PrefixLength 0 and AddressFamily Unknown.
        /// GetSubnetMaskBytes and Contains check for it before touching Prefix.
        /// </summary>
        internal static readonly IPNetworkPrefix Invalid = default(IPNetworkPrefix);

        private const byte MaxPrefixLengthIPv4 = 32;

        private const byte MaxPrefixLengthIPv6 = 128;

        private IPNetworkPrefix(IPAddress prefix, byte prefixLength)
        {
            Prefix = prefix;
            PrefixLength = prefixLength;

            // Mask prefix to ensure it is a network prefix
            var mask = GetSubnetMaskBytes();
            var adr = Prefix.GetAddressBytes();

            // Just in case, should always pass on normal operation
            if (mask is not null && (mask.Length == adr.Length))
            {
                for (var i = 0; i < adr.Length; i++)
                {
                    adr[i] &= mask[i];
                }
            }
            else
            {
                // A null mask, or one whose length differs from the address bytes (4 for IPv4, 16
                // for IPv6), rejects the pair, so no unmasked prefix is ever stored.
                throw new ArgumentException($"Cannot calculate correct mask for network {prefix}/{prefixLength}");
            }

            Prefix = new IPAddress(adr);
        }

        internal IPAddress Prefix { get; }

        internal byte PrefixLength { get; }

        internal AddressFamily AddressFamily => Prefix?.AddressFamily ?? AddressFamily.Unknown;

        /// <summary>
        /// True for a single-host network: /32 for IPv4 or /128 for IPv6, which is what
        /// CreateDirect produces.
        /// </summary>
        internal bool IsDirectHost => AddressFamily == AddressFamily.InterNetwork && PrefixLength == 32
                                      ||
                                      AddressFamily == AddressFamily.InterNetworkV6 && PrefixLength == 128;

        /// <summary>
        /// Equals comparer.
        /// </summary>
        public static bool operator == (IPNetworkPrefix left, IPNetworkPrefix right) => left.Equals(right);

        /// <summary>
        /// Not equals comparer.
        /// </summary>
        public static bool operator != (IPNetworkPrefix left, IPNetworkPrefix right) => !left.Equals(right);

        /// <summary>
        /// Simplified constructor for direct network
        /// </summary>
        /// <param name="hostAddress"></param>
        /// <returns>New instance</returns>
        public static IPNetworkPrefix CreateDirect(IPAddress hostAddress)
        {
            // IPv4 hosts get /32 and every other family gets /128; either way the prefix covers
            // exactly one address.
            var prefixLength = hostAddress.AddressFamily == AddressFamily.InterNetwork ? (byte)32 : (byte)128;
            return Create(hostAddress, prefixLength);
        }

        /// <inheritdoc />
        public bool Equals(IPNetworkPrefix other)
        {
            // Compares the already masked addresses, so prefixes written with different host bits
            // but the same network and length are equal.
            return Equals(Prefix, other.Prefix) && PrefixLength.Equals(other.PrefixLength);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is IPNetworkPrefix)
            {
                var networkPrefix = (IPNetworkPrefix)obj;
                return Equals(networkPrefix);
            }

            return false;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the address hash times 397 with the length; unchecked lets the product
                // wrap instead of throwing in a checked build.
                return ((Prefix is not null ? Prefix.GetHashCode() : 0) * 397)
                       ^ PrefixLength.GetHashCode();
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Prefix, PrefixLength);
        }

        /// <summary>
        /// Get subnet mask from prefix length
        /// </summary>
        /// <returns>Subnet mask according to AddressFamily</returns>
        public byte[] GetSubnetMaskBytes() => this == Invalid
            ? default
            : SubnetMaskConverter.GetSubnetMaskBytes(AddressFamily, PrefixLength);

        internal static IPNetworkPrefix Create(IP_ADDRESS_PREFIX prefix) => new(prefix.Prefix.ToIpAddress(), prefix.PrefixLength);

        internal static IPNetworkPrefix Create(IPAddress prefix, byte prefixLength) => new(prefix, prefixLength);

        internal static IPNetworkPrefix Create(IPAddress prefix, IPAddress subnetMask)
        {
            // Derives the prefix length from the mask bytes through SubnetMaskConverter, then
            // builds and masks the prefix as usual.
            var prefixLength = SubnetMaskConverter.CountPrefixLength(subnetMask.GetAddressBytes());
            return Create(prefix, prefixLength);
        }

        internal static bool TryParse(string value, out IPNetworkPrefix networkPrefix)
        {
            if (!String.IsNullOrEmpty(value))
            {
                var parts = value.Split('/');
                if (parts.Length == 2 &&
                    IPAddress.TryParse(parts[0], out var prefix) &&
                    Byte.TryParse(parts[1], out var prefixLength))
                {
                    bool isIpV4 = prefix.AddressFamily == AddressFamily.InterNetwork && prefixLength <= 32;
                    bool isIpV6 = prefix.AddressFamily == AddressFamily.InterNetworkV6 && prefixLength <= 128;
                    if (isIpV4 || isIpV6)
                    {
                        networkPrefix = Create(prefix, prefixLength);
                        return true;
                    }
                }
            }

            networkPrefix = default;
            return false;
        }

        internal static IPNetworkPrefix Parse(string value)
        {
            // Unlike TryParse, this throws. A missing '/' or a length too large for the family
            // gives FormatException. Malformed parts raise whatever IPAddress.Parse and Byte.Parse
            // throw, e.g. OverflowException for 300.
            var parts = value.Split('/');
            if (parts.Length != 2)
            {
                throw new FormatException("Does not contain '/' parts");
            }

            var prefix = IPAddress.Parse(parts[0]);
            var prefixLength = Byte.Parse(parts[1], CultureInfo.InvariantCulture);
            bool isIpV4 = prefix.AddressFamily == AddressFamily.InterNetwork && prefixLength <= 32;
            bool isIpV6 = prefix.AddressFamily == AddressFamily.InterNetworkV6 && prefixLength <= 128;

            if (!isIpV4 && !isIpV6)
            {
                throw new FormatException("Wrong bits count for address family");
            }

            return Create(prefix, prefixLength);
        }

        internal bool Contains(IPAddress address)
        {
            // Invalid contains nothing, since it has no mask to compare with.
            if (this == Invalid)
            {
                return false;
            }

            var adr = address.GetAddressBytes();
            var pre = Prefix.GetAddressBytes();
            var mas = GetSubnetMaskBytes();

            for (var i = 0; i < mas.Length; i++)
            {
                if (((adr[i] & mas[i]) ^ (pre[i] & mas[i])) != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
