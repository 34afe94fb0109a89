using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     DNS Proxy Section configuration
/// </summary>
public class DnsProxySection : ConfigPropertyBase
{
    /// <summary>
    /// DNS proxy keys are kebab-case.
    /// </summary>
    private const string BYPASSIFNAME = "bypass-ifname";
    private const string DISABLENRIP = "disable-nr-ip";
    private const string FQDNTOIPTABLESIZE = "fqdn-to-ip-table-size";
    private const string FQDNTONRIPTABLESIZE = "fqdn-to-nr-ip-table-size";
    private const string PROXYRULES = "proxy-rules";
    private const string SESSIONTABLESIZE = "session-table-size";

    /// <summary>
    ///     Initializes a new instance of the <see cref="DnsProxySection" /> class
    /// </summary>
    public DnsProxySection()
    {
        BypassIfName = string.Empty;
        // Table sizes are kept as strings in this section, so the JSON holds string values rather
        // than numbers.
        FqdnToIpTableSize = string.Empty;
        FqdnToNrIpTableSize = string.Empty;
        // ProxyRuleSection here differs from the ProxyRulesSection used by the generic proxy.
        ProxyRules = new ConfigArray<ProxyRuleSection>();
        SessionTableSize = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="DnsProxySection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public DnsProxySection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="DnsProxySection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public DnsProxySection(JObject source) : base(source)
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
    ///     Gets or sets the disable Nr. IP
    /// </summary>
    public int DisableNrIp
    {
        // Integer flag rather than a JSON boolean.
        get => GetValue<int>(DISABLENRIP);
        set => Source[DISABLENRIP] = value;
    }

    /// <summary>
    ///     Gets or sets the fqdn to IP table size
    /// </summary>
    public string FqdnToIpTableSize
    {
        get => GetValue<string>(FQDNTOIPTABLESIZE);
        set => Source[FQDNTOIPTABLESIZE] = value;
    }

    /// <summary>
    ///     Gets or sets the fqdn To NrIp table size
    /// </summary>
    public string FqdnToNrIpTableSize
    {
        get => GetValue<string>(FQDNTONRIPTABLESIZE);
        set => Source[FQDNTONRIPTABLESIZE] = value;
    }

    /// <summary>
    ///     Gets or sets the proxy rules
    /// </summary>
    public IConfigArray<ProxyRuleSection> ProxyRules
    {
        get => GetArray<ProxyRuleSection>(PROXYRULES);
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
