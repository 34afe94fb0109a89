/*
 * Tests ConfigPatcher on the default Hydra configuration from Resources.hydra. A Base64 JSON patch
 * is merged in, and a string that is not Base64 is rejected. Multi-hop patches point the first
 * backend pool through a proxy, and a second patch replaces the first proxy everywhere.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using UnifiedSDK.Tunnel.Properties;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class HydraConfigPatchTests
{
    [Fact]
    public void Base64PatchIsMergedIntoTheDefaultConfiguration()
    {
        // The patch names only the pools array, with a single pool on port 8443.
        var patch = """{"modules":{"tranceport":{"backend":{"pools":[{"port":8443}]}}}}""";

        var config = ConfigPatcher.PatchBase64Config(new HydraConfiguration(Resources.hydra), Convert.ToBase64String(Encoding.UTF8.GetBytes(patch)), null);

        // Arrays in the patch replace the whole array; the keys the patch does not name stay.
        Assert.True(JToken.DeepEquals(JToken.Parse("""[{"port":8443}]"""), config.Source.SelectToken("modules.tranceport.backend.pools")));
        // 262144 is the default max_queue, which survives because the patch does not mention it.
        Assert.Equal(262144, (int?)config.Source.SelectToken("modules.tranceport.backend.max_queue"));
    }

    [Fact]
    public void PatchThatIsNotBase64IsRejected()
    {
        // Braces and spaces are outside the Base64 alphabet, so decoding throws FormatException
        // before any merge.
        Assert.Throws<FormatException>(() => ConfigPatcher.PatchBase64Config(new HydraConfiguration(Resources.hydra), "{not base64}", null));
    }

    [Fact]
    public void MultiHopRoutesTheFirstPoolThroughTheFirstProxy()
    {
        var config = new HydraConfiguration(Resources.hydra);
        // The proxy's authorization uses the Basic scheme; the pool's auth is expected to hold
        // only the part after it, c2VjcmV0.
        var proxy = new ProxyServer { Ipv4 = "192.0.2.7", Port = "8080", Sni = "proxy.test", Headers = new ProxyServerHeaders { ProxyAuthorization = "Basic c2VjcmV0" } };

        config = ConfigPatcher.PatchMultiHopConfig(config, [proxy], null);

        var pool = config.Source.SelectToken("modules.tranceport.backend.pools[0]")!;
        // The first pool's link becomes evssl_proxy, and the string port "8080" is written as the
        // number 8080.
        Assert.Equal("evssl_proxy", (string?)pool["link"]);
        Assert.Equal("c2VjcmV0", (string?)pool["proxy"]!["auth"]);
        Assert.Equal(8080, (int?)pool["proxy"]!["port"]);
    }

    [Fact]
    public void MultiHopOverAConfigThatHasAProxyTakesTheNewProxy()
    {
        var source = JObject.Parse(Resources.hydra);
        // A sections array with one named section is added under sd.routes.default; the final
        // assertion reads the proxies of its sections.
        source.SelectToken("sd.routes.default")!["sections"] = new JArray(new JObject { ["name"] = "default" });
        var config = new HydraConfiguration(source.ToString());
        var first = new ProxyServer { Ipv4 = "192.0.2.7", Port = "8080", Sni = "proxy.test", Headers = new ProxyServerHeaders { ProxyAuthorization = "Basic c2VjcmV0" } };
        var second = new ProxyServer { Ipv4 = "192.0.2.8", Port = "8081", Sni = "proxy2.test", Headers = new ProxyServerHeaders { ProxyAuthorization = "Basic b3RoZXI=" } };
        config = ConfigPatcher.PatchMultiHopConfig(config, [first], null);

        config = ConfigPatcher.PatchMultiHopConfig(config, [second], null);

        var pool = config.Source.SelectToken("modules.tranceport.backend.pools[0]")!;
        Assert.Equal("192.0.2.8", (string?)pool["proxy"]!["addr"]);
        Assert.Equal(["192.0.2.8"], config.Source.SelectTokens("sd.routes.default.sections[*].proxies[*].addr").Select(p => (string?)p).Distinct());
    }
}
