using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

namespace UnifiedSDK.Tunnel.Tests;

internal static class SdkSetup
{
    /// <summary>
    /// What SdkProvider.Initialize sets up for the firewall (its code-signing check cannot pass here):
    /// the firewall and the NetFilter driver, enabled.
    /// </summary>
    internal static Firewall EnableFirewallAndNetFilter()
    {
        var configuration = SdkProvider.Configuration;
        configuration.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(configuration.NetFilterApi64Directory);
        File.WriteAllBytes(configuration.NFApiPath, []);
        NetFilterDriver.Register("netfilter2");
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        SdkProvider.NetFilterSdkProvider.EnableNetFilter("netfilter2");
        return firewall;
    }
}
