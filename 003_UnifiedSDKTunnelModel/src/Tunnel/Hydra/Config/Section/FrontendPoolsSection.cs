using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Frontend pool section configuration
/// </summary>
public class FrontendPoolsSection : ConfigPropertyBase
{
    private const string ID = "id";
    private const string IMPLEMENTATION = "impl";
    private const string IP = "ip";
    private const string LINK = "link";
    /// <summary>
    /// Key names use the ltv prefix; the constant LTCEST maps to ltv_est.
    /// </summary>
    private const string LTVCLO = "ltv_clo";
    private const string LTCEST = "ltv_est";
    private const string MAXCNT = "max_cnt";
    private const string PORT = "port";
    private const string PREALLOCATION = "prealloc";
    private const string PRECONNECT = "preconnect";

    /// <summary>
    ///     Initializes a new instance of the <see cref="FrontendPoolsSection" /> class
    /// </summary>
    public FrontendPoolsSection()
    {
        // Seeds string keys with empty values; numeric keys stay absent until set.
        Implementation = string.Empty;
        Ip = string.Empty;
        Link = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FrontendPoolsSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public FrontendPoolsSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FrontendPoolsSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public FrontendPoolsSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the this will map to `transport_protocol_t::frontend_info::id`
    /// </summary>
    public int Id
    {
        get => GetValue<int>(ID);
        set => Source[ID] = value;
    }

    /// <summary>
    ///     Gets or sets the implementation to use for this frontend pool, e.g: `dtls` or `http`
    /// </summary>
    public string Implementation
    {
        get => GetValue<string>(IMPLEMENTATION);
        set => Source[IMPLEMENTATION] = value;
    }

    /// <summary>
    ///     Gets or sets the ip to bind to
    /// </summary>
    public string Ip
    {
        get => GetValue<string>(IP);
        set => Source[IP] = value;
    }

    /// <summary>
    ///     Gets or sets the link to use for opening descriptors
    /// </summary>
    public string Link
    {
        get => GetValue<string>(LINK);
        set => Source[LINK] = value;
    }

    /// <summary>
    ///     Gets or sets the clo time before a connection is deemed to be a clo
    /// </summary>
    public int LtvClo
    {
        get => GetValue<int>(LTVCLO);
        set => Source[LTVCLO] = value;
    }

    /// <summary>
    ///     Gets or sets the connection time before a connection is deemed to be established
    /// </summary>
    public int LtvEst
    {
        get => GetValue<int>(LTCEST);
        set => Source[LTCEST] = value;
    }

    /// <summary>
    ///     Gets or sets the maximum number of consecutive sends before this descriptor is returned to the pool
    /// </summary>
    public int MaxCnt
    {
        // After this many consecutive sends the descriptor goes back to the pool.
        get => GetValue<int>(MAXCNT);
        set => Source[MAXCNT] = value;
    }

    /// <summary>
    ///     Gets or sets the port to listen at
    /// </summary>
    public int Port
    {
        get => GetValue<int>(PORT);
        set => Source[PORT] = value;
    }

    /// <summary>
    ///     Gets or sets the number of descriptors to pre-allocate
    /// </summary>
    public int PreAllocation
    {
        get => GetValue<int>(PREALLOCATION);
        set => Source[PREALLOCATION] = value;
    }

    /// <summary>
    ///     Gets or sets the number of descriptors to connect immediately
    /// </summary>
    public int PreConnect
    {
        get => GetValue<int>(PRECONNECT);
        set => Source[PRECONNECT] = value;
    }
}
