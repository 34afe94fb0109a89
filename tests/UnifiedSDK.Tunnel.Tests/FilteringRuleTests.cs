/*
 * Tests how rules built with DefaultRuleBuilderFactory convert to NetFilter native rules. A
 * filtering rule expands by its port lists, and its address becomes bytes with a full mask. A
 * binding rule gives one native rule per local port, with the process name lower-cased, the prefix
 * turned into a mask and the new local address as bytes.
 */
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class FilteringRuleTests
{
    private readonly DefaultRuleBuilderFactory factory = new();

    /// <summary>
    /// Traced counts: no ports give 1 rule, local ports 80 and 443 give 2, and those two plus
    /// remote port 53 still give 2.
    /// </summary>
    [Theory]
    [InlineData(new int[0], new int[0], 1)]
    [InlineData(new[] { 80, 443 }, new int[0], 2)]
    [InlineData(new[] { 80, 443 }, new[] { 53 }, 2)]
    public void FilteringRuleExpandsToOneNativeRulePerPort(int[] localPorts, int[] remotePorts, int expected)
    {
        var rule = factory.CreateFilteringRule("test", "block host")
            .WithProtocol(ProtocolType.Tcp)
            .WithLocalPorts(localPorts)
            .WithRemotePorts(remotePorts)
            .WithRemoteIPAddress(IPAddress.Parse("192.0.2.10"))
            .WithFilteringFlags(FilteringFlags.Block)
            .Build(FilteringRule.BLOCKWEIGHT);

        var native = new NetFilterSdkFilteringRuleConverter().Convert(rule).ToArray();

        Assert.Equal(expected, native.Length);
        // A single remote address is written as four bytes, and its mask is 255.255.255.255.
        Assert.All(native, n => Assert.Equal(new byte[] { 192, 0, 2, 10 }, n.remoteIpAddress));
        Assert.All(native, n => Assert.Equal(new byte[] { 255, 255, 255, 255 }, n.remoteIpAddressMask));
        Assert.All(native, n => Assert.Null(n.localIpAddress));
        // Ports are written in network byte order.
        Assert.Equal(localPorts.Select(p => (ushort)IPAddress.HostToNetworkOrder((short)p)), native.Where(n => n.localPort != 0).Select(n => n.localPort));
    }

    [Fact]
    public void BindingRuleRebindsAProcessToTheNewAddress()
    {
        var rule = factory.CreateBindingRule("test")
            .WithProcessName("Browser.EXE")
            .WithAddressFamily(AddressFamily.InterNetwork)
            .WithLocalIPNetworkPrefix(Model.Common.Networking.IPNetworkPrefix.Parse("10.0.0.0/8"))
            .WithNewLocalIPAddress(IPAddress.Parse("192.168.1.20"))
            .WithLocalPorts(5000, 5001)
            .WithFilteringFlags(FilteringFlags.Filter)
            .Build();

        var native = new NetFilterSdkBindingRuleConverter().Convert(rule);

        Assert.Equal(2, native.Length);
        // Browser.EXE comes out lower-cased as browser.exe.
        Assert.All(native, n => Assert.Equal("browser.exe", n.processName));
        Assert.All(native, n => Assert.Equal(new byte[] { 255, 0, 0, 0 }, n.localIpAddressMask));
        Assert.All(native, n => Assert.Equal(new byte[] { 192, 168, 1, 20 }, n.newLocalIpAddress));
    }
}
