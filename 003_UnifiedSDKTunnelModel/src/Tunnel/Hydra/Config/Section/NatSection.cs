using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     NAT section configuration
/// </summary>
public class NatSection : ConfigPropertyBase
{
    /// <summary>
    /// NAT keys are kebab-case and all values are kept as strings.
    /// </summary>
    private const string CONNTRACKTABLEMAXCOUNT = "conntrack-table-max-count";
    private const string CONNTRACKTABLESIZE = "conntrack-table-size";
    private const string IPTOFQDNTABLESIZE = "ip-to-fqdn-table-size";
    private const string LOGLEVEL = "log-level";
    private const string NRIPTOFQDNTABLESIZE = "nr-ip-to-fqdn-table-size";

    /// <summary>
    ///     Initializes a new instance of the <see cref="NatSection" /> class
    /// </summary>
    public NatSection()
    {
        // Every key is seeded with an empty string so new JSON lists all five.
        ConntrackTableMaxCount = string.Empty;
        ConntrackTableSize = string.Empty;
        IpToFqdnTableSize = string.Empty;
        // The log level is held as text; no set of accepted values is checked here.
        LogLevel = string.Empty;
        NrIpToFqdnTableSize = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="NatSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public NatSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="NatSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public NatSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the conn track table max count
    /// </summary>
    public string ConntrackTableMaxCount
    {
        get => GetValue<string>(CONNTRACKTABLEMAXCOUNT);
        set => Source[CONNTRACKTABLEMAXCOUNT] = value;
    }

    /// <summary>
    ///     Gets or sets the conn track table size
    /// </summary>
    public string ConntrackTableSize
    {
        get => GetValue<string>(CONNTRACKTABLESIZE);
        set => Source[CONNTRACKTABLESIZE] = value;
    }

    /// <summary>
    ///     Gets or sets the ip to fqdn table size
    /// </summary>
    public string IpToFqdnTableSize
    {
        get => GetValue<string>(IPTOFQDNTABLESIZE);
        set => Source[IPTOFQDNTABLESIZE] = value;
    }

    /// <summary>
    ///     Gets or sets the log level
    /// </summary>
    public string LogLevel
    {
        // Reads the log level as a string from the JSON.
        get => GetValue<string>(LOGLEVEL);
        set => Source[LOGLEVEL] = value;
    }

    /// <summary>
    ///     Gets or sets the Nr. IP To fqdn table size
    /// </summary>
    public string NrIpToFqdnTableSize
    {
        get => GetValue<string>(NRIPTOFQDNTABLESIZE);
        set => Source[NRIPTOFQDNTABLESIZE] = value;
    }
}
