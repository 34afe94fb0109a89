using System.Net;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Configuration of virtual network interface adapter.
    /// </summary>
    /// <param name="LocalAddress">Ip address to be assigned to the virtual network interface.</param>
    /// <param name="RemoteAddress">Remote ip address of virtual network interface.</param>
    /// <param name="PrefixLength">Subnet mask assigned to the virtual network interface.</param>
    /// <param name="UseDhcp">Use Dynamic Host Configuration Protocol to assign ip address and subnet mask to the virtual network interface.</param>
    [System.Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal sealed record NetworkInterfaceConfiguration
    {
        /// <summary>
        /// Gets undefined instance of <see cref="NetworkInterfaceConfiguration" />
        /// </summary>
        public static readonly NetworkInterfaceConfiguration Undefined = new NetworkInterfaceConfiguration
        {
            LocalAddress = IPAddress.Any,
            RemoteAddress = IPAddress.Any,
            PrefixLength = SubnetMaskConverter.CountPrefixLength(IPAddress.Any.GetAddressBytes()),
            UseDhcp = false,
        };

        public static readonly NetworkInterfaceConfiguration Default = new NetworkInterfaceConfiguration
        {
            LocalAddress = new IPAddress(new byte[] { 100, 127, 255, 249 }),
            RemoteAddress = new IPAddress(new byte[] { 100, 127, 255, 254 }),
            PrefixLength = SubnetMaskConverter.CountPrefixLength(new byte[] { 255, 255, 255, 248 }),
            UseDhcp = false,
        };

        public bool UseDhcp { get; set; }
        public IPAddress LocalAddress { get; set; }
        public IPAddress RemoteAddress { get; set; }
        public byte PrefixLength { get; set; }

        public override string ToString()
        {
            return $"LocalAddress: {LocalAddress}; RemoteAddress: {RemoteAddress}; PrefixLength: {PrefixLength}; UseDhcp: {UseDhcp}";
        }

        /// <summary>
        /// Lets callers unpack with tuple syntax, such as var (dhcp, local, remote, prefix) =
        /// config.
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
