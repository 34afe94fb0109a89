/*
 * Tests how fireshield configurations end up in the Hydra configuration. FireshieldService takes a
 * remote configuration, then a client one. ConfigPatcher.PatchFireshieldConfig then writes the
 * result into the default Hydra configuration from Resources.hydra, and category rule files go
 * under FireshieldDataPath. The Fireshield helper builds a small JSON configuration with one
 * block_alert_page category whose only domain is bad.example.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;
using UnifiedSDK.Tunnel.Properties;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class FireshieldHydraConfigTests
{
    /// <summary>
    /// HydraTunnel.StartVpn applies the remote fireshield configuration, then the client's over it,
    /// and ToHydraConfig patches the result into the Hydra configuration last.
    /// </summary>
    [Fact]
    public void ClientFireshieldConfigurationReachesTheHydraConfigurationOverTheRemoteOne()
    {
        var config = SdkProvider.Configuration;
        config.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var fireshield = SdkProvider.GetRequiredService<FireshieldService>();
        // The remote configuration is applied first and the client one second; the asserts expect
        // the client values to win.
        fireshield.ApplyFireshieldConfig(Fireshield("remote.example", "ads"), FireshieldConfigurationType.Remote);
        fireshield.ApplyFireshieldConfig(Fireshield("alert.example", "malware"), FireshieldConfigurationType.Client);

        var hydra = ConfigPatcher.PatchFireshieldConfig(new HydraConfiguration(Resources.hydra), fireshield, config.FireshieldDataPath, null).Source;

        // The alert page domain is the client's alert.example, not remote.example.
        Assert.Equal("alert.example", (string?)hydra.SelectToken("modules.viper.generic-proxy.plugin-chain[0].alert-page.domain"));
        var categories = hydra.SelectToken("modules.viper.categorization.categories")!.Select(p => ((string?)p["category"], (string?)p["type"], (string?)p["dst-ip"]));
        // The categories are safe through the vpn, then malware sent to the alert page at
        // 127.0.0.1. The remote ads category does not appear.
        Assert.Equal([("safe", "vpn", null), ("malware", "block_alert_page", "127.0.0.1")], categories);
        var rulesFile = (string)hydra.SelectToken("modules.viper.categorization.category-rules[0].file")!;
        // The rule file is named after its source and category, client_malware, and holds the
        // category's domain list.
        Assert.Equal(Path.Combine(config.FireshieldDataPath, "client_malware"), rulesFile);
        Assert.Equal("bad.example", File.ReadAllText(rulesFile));
    }

    [Fact]
    public void RemoteConfigurationWithDomainsInAFileWritesRemoteRuleFiles()
    {
        var config = SdkProvider.Configuration;
        config.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        Directory.CreateDirectory(config.FireshieldDataPath);
        // slices.json maps the ads category to a list holding ads.example.
        File.WriteAllText(Path.Combine(config.FireshieldDataPath, "slices.json"), new JObject { ["ads"] = new JArray("ads.example") }.ToString());
        var remote = JObject.Parse(Fireshield("remote.example", "ads"));
        // A domains value written as ##name## points at a file in FireshieldDataPath instead of
        // inline lists.
        remote["domains"] = "##slices.json##";
        var fireshield = SdkProvider.GetRequiredService<FireshieldService>();

        fireshield.ApplyFireshieldConfig(remote.ToString(), FireshieldConfigurationType.Remote);

        Assert.Equal("ads.example", File.ReadAllText(Path.Combine(config.FireshieldDataPath, "remote_ads")));
        // A remote configuration writes remote_ files only, so no client_ads file appears.
        Assert.False(File.Exists(Path.Combine(config.FireshieldDataPath, "client_ads")));
    }

    private static string Fireshield(string alertDomain, string category) => new JObject
    {
        ["enabled"] = true,
        ["services"] = new JArray("ip"),
        ["categories"] = new JArray(new JObject { ["category"] = category, ["type"] = "block_alert_page" }),
        ["domains"] = new JObject { [category] = new JArray("bad.example") },
        ["alert_page"] = new JObject { ["domain"] = alertDomain, ["path"] = "/blocked" },
    }.ToString();
}
