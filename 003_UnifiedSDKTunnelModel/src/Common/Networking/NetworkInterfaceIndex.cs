/*
 * Wraps an operating-system network interface index in a value type with value equality. This lets
 * indices from routing calls, adapters and native rows be compared and used as keys. Implicit
 * conversions to and from int let plain integers mix with it freely.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    [Serializable]
    internal readonly struct NetworkInterfaceIndex : IEquatable<NetworkInterfaceIndex>
    {
        /// <summary>
        /// -1 marks a failed lookup; default(NetworkInterfaceIndex) has Index 0, not Unknown.
        /// </summary>
        internal static readonly NetworkInterfaceIndex Unknown = new(-1);
        internal static readonly NetworkInterfaceIndex Loopback = new(NetworkInterface.LoopbackInterfaceIndex);
        internal static readonly NetworkInterfaceIndex IPv6Loopback = new(NetworkInterface.IPv6LoopbackInterfaceIndex);

        internal NetworkInterfaceIndex(int index)
        {
            Index = index;
        }

        internal int Index { get; }

        /// <summary>
        /// Both directions are implicit and lossless: the int is stored unchanged, including
        /// negative values such as Unknown.
        /// </summary>
        public static implicit operator int(NetworkInterfaceIndex index) => ToInt32(index);

        public static implicit operator NetworkInterfaceIndex(int index) => ToNetworkInterfaceIndex(index);

        public static bool operator == (NetworkInterfaceIndex left, NetworkInterfaceIndex right) => left.Equals(right);

        public static bool operator != (NetworkInterfaceIndex left, NetworkInterfaceIndex right) => !left.Equals(right);

        /// <inheritdoc />
        public bool Equals(NetworkInterfaceIndex other) => Index == other.Index;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is NetworkInterfaceIndex ? Equals((NetworkInterfaceIndex)obj) : false;

        /// <inheritdoc />
        public override int GetHashCode() => Index.GetHashCode();

        /// <inheritdoc />
        public override string ToString() => Index.ToString(CultureInfo.InvariantCulture);

        internal static int ToInt32(NetworkInterfaceIndex index) => index.Index;

        internal static NetworkInterfaceIndex ToNetworkInterfaceIndex(int index) => new NetworkInterfaceIndex(index);
    }
}
