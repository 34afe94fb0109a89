using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Core.Model.Enums;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class BypassRouteTests
{
    [Fact]
    public void BypassDomainInDnsAnswerGetsStaticRoute()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        SdkProvider.Configuration.SetApplicationCommonDataPath(data);
        SdkProvider.Configuration.NetFilterDriverName = "netfilter2";
        Directory.CreateDirectory(Path.GetDirectoryName(SdkProvider.Configuration.NFApiPath)!);
        File.WriteAllBytes(SdkProvider.Configuration.NFApiPath, []);
        NetFilterDriver.Register("netfilter2");

        SdkProvider.Firewall.Enable();
        SdkProvider.NetFilterSdkProvider.EnableNetFilter("netfilter2");

        // The tunnel is up on the loopback adapter; the physical adapter is the primary one.
        var tunnelProvider = SdkProvider.GetRequiredService<TunnelProvider>();
        Assert.NotEqual(NetworkInterfaceIndex.Unknown, tunnelProvider.PrimaryNetworkInterface);
        typeof(TunnelProvider).GetProperty(nameof(TunnelProvider.TunnelNetworkInterface), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(tunnelProvider, NetworkInterfaceIndex.Loopback);

        var module = SdkProvider.GetRequiredService<ManualBypassDomainsFirewallModule>();
        module.Enable();
        module.UpdateDomains(["bypass.example"]);
        module.Update(OperationalState.TunnelConnected, SdkProvider.GetRequiredService<UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Firewall>());

        var answer = IPAddress.Parse("198.51.100.7");
        NFAPI.UdpCreate(1, (uint)Environment.ProcessId, new IPEndPoint(IPAddress.Any, 50000));
        NFAPI.UdpData(1, false, new IPEndPoint(IPAddress.Parse("192.0.2.53"), 53), DnsAnswer("bypass.example", answer));

        var routes = UnsafeNativeMethods.EnumIpForwardTable(AddressFamily.InterNetwork);
        Assert.Contains(routes, r => r.DestinationPrefix.PrefixLength == 32
                                     && r.DestinationPrefix.Prefix.ToIpAddress().Equals(answer)
                                     && r.InterfaceIndex == (uint)tunnelProvider.PrimaryNetworkInterface.Index);
    }

    private static byte[] DnsAnswer(string name, IPAddress address)
    {
        var packet = new List<byte> { 0x12, 0x34, 0x81, 0x80, 0, 1, 0, 1, 0, 0, 0, 0 };
        foreach (var label in name.Split('.'))
        {
            packet.Add((byte)label.Length);
            packet.AddRange(System.Text.Encoding.ASCII.GetBytes(label));
        }

        packet.AddRange(new byte[] { 0, 0, 1, 0, 1, 0xC0, 0x0C, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4 });
        packet.AddRange(address.GetAddressBytes());
        return packet.ToArray();
    }
}
