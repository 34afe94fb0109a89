/*
 * Checks IsReserved on addresses and prefixes, and how IPNetworkPrefix.Parse masks a prefix and
 * tests membership.
 */
using System.Net;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class ReservedNetworkTests
{
    [Theory]
    [InlineData("169.254.20.1", true)]
    [InlineData("192.0.2.10", false)]
    public void AddressIsReserved(string address, bool reserved)
    {
        Assert.Equal(reserved, IPAddress.Parse(address).IsReserved());
    }

    [Theory]
    [InlineData("169.254.3.0/24", true)]
    [InlineData("169.254.0.0/15", false)]
    [InlineData("192.168.1.0/24", false)]
    public void PrefixIsReservedOnlyInsideAReservedNetwork(string prefix, bool reserved)
    {
        Assert.Equal(reserved, IPNetworkPrefix.Parse(prefix).IsReserved());
    }

    [Theory]
    [InlineData("10.20.30.40/8", "10.0.0.0", "10.255.1.1", true)]
    [InlineData("10.20.30.40/8", "10.0.0.0", "11.0.0.1", false)]
    public void PrefixIsMaskedAndContainsItsHosts(string value, string network, string host, bool contains)
    {
        var prefix = IPNetworkPrefix.Parse(value);

        Assert.Equal(IPAddress.Parse(network), prefix.Prefix);
        Assert.Equal(contains, prefix.Contains(IPAddress.Parse(host)));
    }
}
