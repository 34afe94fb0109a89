using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Frontend section configuration
/// </summary>
public class FrontendSection : ConfigPropertyBase
{
    /// <summary>
    /// Same keys as the backend section, so both sides share one JSON shape.
    /// </summary>
    private const string FLUSH = "flush";
    private const string FLUSHTYPE = "flush_type";
    private const string MAXQUEUE = "max_queue";
    private const string POOLS = "pools";

    /// <summary>
    ///     Initializes a new instance of the <see cref="FrontendSection" /> class
    /// </summary>
    public FrontendSection()
    {
        // Seeds an empty pools array so new JSON has the pools key.
        Pools = new ConfigArray<FrontendPoolsSection>();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FrontendSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public FrontendSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FrontendSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public FrontendSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the idle timeout (seconds), connections are closed after these many seconds become idle; `0` to disable timeout
    /// </summary>
    public int Flush
    {
        // Zero disables the idle timeout.
        get => GetValue<int>(FLUSH);
        set => Source[FLUSH] = value;
    }

    /// <summary>
    ///     Gets or sets the flush type, idle timeout for paths (seconds), path are closed after these many seconds become idle
    /// </summary>
    public int FlushType
    {
        get => GetValue<int>(FLUSHTYPE);
        set => Source[FLUSHTYPE] = value;
    }

    /// <summary>
    ///     Gets or sets the local queue max depth (pkts), packets will be dropped if the producer outperforms the transport
    /// </summary>
    public int MaxQueue
    {
        get => GetValue<int>(MAXQUEUE);
        set => Source[MAXQUEUE] = value;
    }

    /// <summary>
    ///     Gets or sets Frontend pools
    /// </summary>
    public IConfigArray<FrontendPoolsSection> Pools
    {
        get => GetArray<FrontendPoolsSection>(POOLS);
        // Setting replaces the entire pools array in the JSON.
        set => Source[POOLS] = ToJson(value);
    }
}
