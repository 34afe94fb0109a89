using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Backend section configuration
/// </summary>
public class BackendSection : ConfigPropertyBase
{
    /// <summary>
    /// Keys use snake_case like the pool entries below them.
    /// </summary>
    private const string POOLS = "pools";
    private const string FLUSH = "flush";
    private const string FLUSHTYPE = "flush_type";
    private const string MAXQUEUE = "max_queue";

    /// <summary>
    ///     Initializes a new instance of the <see cref="BackendSection" /> class
    /// </summary>
    public BackendSection()
    {
        // Seeds an empty pools array so a new section serializes with a pools key present.
        Pools = new ConfigArray<BackendPoolsSection>();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="BackendSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public BackendSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="BackendSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public BackendSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the idle timeout (seconds), connections are closed after these many seconds become idle; `0` to disable timeout
    /// </summary>
    public int Flush
    {
        // Zero here disables the idle timeout.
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
    ///     Gets or sets backend pools
    /// </summary>
    public IConfigArray<BackendPoolsSection> Pools
    {
        // The getter builds the array view from the pools key; the setter replaces the whole JSON
        // array via ToJson.
        get => GetArray<BackendPoolsSection>(POOLS);
        set => Source[POOLS] = ToJson(value);
    }
}
