/*
 * Wraps the remote configuration's "backendUrls" entry. The getter reads that key from Source, and
 * the setter writes the array back as JSON.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Internal;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Configuration.ConfigurationItem;

public class SdkRemoteConfiguration : ConfigPropertyBase
{
    public SdkRemoteConfiguration()
    {
        // A new object starts with an empty array, while the string constructor leaves the value
        // to whatever the source holds.
        BackendUrls = new ConfigArray<string>();
    }

    public SdkRemoteConfiguration(string source) : base(source)
    {
    }

    public IConfigArray<string> BackendUrls
    {
        get => GetStringArray("backendUrls");
        set => Source["backendUrls"] = ToJson(value);
    }
}
