using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Backend pool section configuration
/// </summary>
public class BackendPoolsSection : ConfigPropertyBase
{
    private const string ALLOCATE = "allocate";
    /// <summary>
    /// Keys here are the engine's snake_case JSON names; renaming a constant's value changes the
    /// emitted settings.
    /// </summary>
    private const string ERRORRINGSIZE = "err_ring_sz";
    private const string FRAMESIZE = "frame_size";
    private const string ID = "id";
    private const string IMPLEMENTATION = "impl";
    private const string IP = "ip";
    private const string LINK = "link";
    private const string PORT = "port";
    private const string PREALLOCATION = "prealloc";
    private const string PRECONNECT = "preconnect";
    private const string SNDBUFFER = "sndbuf";
    private const string STATERINGSIZE = "state_ring_sz";

    /// <summary>
    ///     Initializes a new instance of the <see cref="BackendPoolsSection" /> class
    /// </summary>
    public BackendPoolsSection()
    {
        // The parameterless constructor seeds string keys with empty strings so they appear in the
        // JSON; the source-based constructors leave whatever the source holds.
        Implementation = string.Empty;
        Ip = string.Empty;
        Link = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="BackendPoolsSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public BackendPoolsSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="BackendPoolsSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public BackendPoolsSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets thenumber of resources allocated in the pool
    /// </summary>
    public int Allocate
    {
        // Int properties are read with GetValue from the JSON key, so an absent key yields
        // whatever GetValue returns for a missing int.
        get => GetValue<int>(ALLOCATE);
        set => Source[ALLOCATE] = value;
    }

    /// <summary>
    ///     Gets or sets the Maximum number of entries in the error ring
    /// </summary>
    public int ErrorRingSize
    {
        get => GetValue<int>(ERRORRINGSIZE);
        set => Source[ERRORRINGSIZE] = value;
    }

    /// <summary>
    ///     Gets or sets the maximum frame size (bytes)
    /// </summary>
    public int FrameSize
    {
        get => GetValue<int>(FRAMESIZE);
        set => Source[FRAMESIZE] = value;
    }

    /// <summary>
    ///     Gets or sets this will map to `transport_protocol_t::backend_info::id`
    /// </summary>
    public int Id
    {
        get => GetValue<int>(ID);
        set => Source[ID] = value;
    }

    /// <summary>
    ///     Gets or sets the implementation to use for this pool, e.g: `dtls`, `hmux`, `http`, etc..
    /// </summary>
    public string Implementation
    {
        get => GetValue<string>(IMPLEMENTATION);
        set => Source[IMPLEMENTATION] = value;
    }

    /// <summary>
    ///     Gets or sets the IP where the peer is listening at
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
    ///     Gets or sets therPort where the peer is listening at
    /// </summary>
    public int Port
    {
        // Stored as a JSON integer; no range check is done here, so values outside the port range
        // pass through.
        get => GetValue<int>(PORT);
        set => Source[PORT] = value;
    }

    /// <summary>
    ///     Gets or sets the Number of descriptors to pre-allocate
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

    /// <summary>
    ///     Gets or sets the transport send-buffer size (kB)
    /// </summary>
    public int SndBuffer
    {
        // The unit for this value is kilobytes, not bytes like FrameSize.
        get => GetValue<int>(SNDBUFFER);
        set => Source[SNDBUFFER] = value;
    }

    /// <summary>
    ///     Gets or sets the maximum number of allocated state resources we keep
    /// </summary>
    public int StateRingSize
    {
        get => GetValue<int>(STATERINGSIZE);
        set => Source[STATERINGSIZE] = value;
    }
}
