using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Generic proxy section configuration
/// </summary>
public class GenericProxySection : ConfigPropertyBase
{
    private const string BYPASSIFNAME = "bypass-ifname";
    private const string ENABLEVPRHEADERS = "enable-vpr-headers";
    /// <summary>
    /// Plugin chain is an array of nested sections, serialized with ToJson.
    /// </summary>
    private const string PLUGINCHAIN = "plugin-chain";
    private const string PROXYRULES = "proxy-rules";
    private const string SESSIONTABLESIZE = "session-table-size";

    /// <summary>
    ///     Initializes a new instance of the <see cref="GenericProxySection" /> class
    /// </summary>
    public GenericProxySection()
    {
        BypassIfName = string.Empty;

        // PluginChain and ProxyRules start as empty arrays so both keys appear in new JSON.
        PluginChain = new ConfigArray<PluginChainSection>();

        ProxyRules = new ConfigArray<ProxyRulesSection>();

        SessionTableSize = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="GenericProxySection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public GenericProxySection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="GenericProxySection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public GenericProxySection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the interface to bypass
    /// </summary>
    public string BypassIfName
    {
        get => GetValue<string>(BYPASSIFNAME);
        set => Source[BYPASSIFNAME] = value;
    }

    /// <summary>
    ///     Gets or sets the enable VPR-HEADERS
    /// </summary>
    public int EnableVprHeaders
    {
        // Integer flag rather than a JSON boolean.
        get => GetValue<int>(ENABLEVPRHEADERS);
        set => Source[ENABLEVPRHEADERS] = value;
    }

    /// <summary>
    ///     Gets or sets the proxy plugin chain
    /// </summary>
    public IConfigArray<PluginChainSection> PluginChain
    {
        get => GetArray<PluginChainSection>(PLUGINCHAIN);
        set => Source[PLUGINCHAIN] = ToJson(value);
    }

    /// <summary>
    ///     Gets or sets the proxy rules
    /// </summary>
    public IConfigArray<ProxyRulesSection> ProxyRules
    {
        get => GetArray<ProxyRulesSection>(PROXYRULES);
        set => Source[PROXYRULES] = ToJson(value);
    }

    /// <summary>
    ///     Gets or sets the session table size
    /// </summary>
    public string SessionTableSize
    {
        get => GetValue<string>(SESSIONTABLESIZE);
        set => Source[SESSIONTABLESIZE] = value;
    }
}
