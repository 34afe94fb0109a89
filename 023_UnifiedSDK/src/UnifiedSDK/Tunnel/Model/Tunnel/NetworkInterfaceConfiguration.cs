/*
 * Serializable record with the local and remote IP addresses, prefix length and DHCP flag of a
 * tunnel interface. Undefined uses IPAddress.Any for both addresses, and Default gives fixed
 * addresses in 100.127.255.x. Both compute the prefix length from mask bytes through
 * CalculatePrefixLength. Deconstruct overloads let callers unpack two, three or four values.
 */
using System;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    [Serializable]
    internal sealed record NetworkInterfaceConfiguration
    {

        /// <summary>
        /// Holds the same values as the parameterless constructor, so record value equality makes
        /// new NetworkInterfaceConfiguration() equal to Undefined.
        /// </summary>
        public static readonly NetworkInterfaceConfiguration Undefined =
                new NetworkInterfaceConfiguration {
                    LocalAddress = IPAddress.Any, RemoteAddress = IPAddress.Any,
                    PrefixLength = (byte)IPAddress.Any.GetAddressBytes().CalculatePrefixLength(),
                    UseDhcp = false
                };

        public static readonly NetworkInterfaceConfiguration Default = new NetworkInterfaceConfiguration {
            LocalAddress = new IPAddress(new byte[] { 100, 127, 255, 249 }), RemoteAddress = new IPAddress(new byte[] { 100, 127, 255, 254 }),
            PrefixLength = (byte)new byte[] { 255, 255, 255, 248 }.CalculatePrefixLength(), UseDhcp = false
        };

        public bool UseDhcp { get; set; }
        public IPAddress LocalAddress { get; set; }
        public IPAddress RemoteAddress { get; set; }

        public byte PrefixLength { get; set; }

        /// <summary>
        /// Starts every instance at the Undefined values, and UseDhcp stays false unless an
        /// initializer sets it.
        /// </summary>
        public NetworkInterfaceConfiguration()
        {
            LocalAddress = IPAddress.Any;
            RemoteAddress = IPAddress.Any;
            PrefixLength = (byte)IPAddress.Any.GetAddressBytes().CalculatePrefixLength();
        }

        /// <summary>
        /// Replaces the record's generated ToString with a fixed field order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("LocalAddress: {0}, RemoteAddress: {1}, PrefixLength: {2}, UseDhcp: {3}",
                LocalAddress, RemoteAddress, PrefixLength, UseDhcp);
        }

        /// <summary>
        /// Four-element form, with UseDhcp first.
        /// </summary>
        public void Deconstruct(out bool useDhcp, out IPAddress localAddress, out IPAddress remoteAddress, out byte prefixLength)
        {
            useDhcp = UseDhcp;
            localAddress = LocalAddress;
            remoteAddress = RemoteAddress;
            prefixLength = PrefixLength;
        }

        public void Deconstruct(out IPAddress localAddress, out IPAddress remoteAddress, out byte prefixLength)
        {
            localAddress = LocalAddress;
            remoteAddress = RemoteAddress;
            prefixLength = PrefixLength;
        }

        public void Deconstruct(out IPAddress localAddress, out IPAddress remoteAddress)
        {
            localAddress = LocalAddress;
            remoteAddress = RemoteAddress;
        }
    }
}
