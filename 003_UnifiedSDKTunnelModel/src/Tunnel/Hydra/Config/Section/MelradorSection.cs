using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     MELRADOR section configuration
/// </summary>
public class MelradorSection : ConfigPropertyBase
{
    /// <summary>
    /// Same JSON key as the error ring size in the backend pools section.
    /// </summary>
    private const string ErrRingSize = "err_ring_sz";

    /// <summary>
    ///     Initializes a new instance of the <see cref="MelradorSection" /> class
    /// </summary>
    public MelradorSection()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="MelradorSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public MelradorSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="MelradorSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public MelradorSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the maximum number of entries in the error ring
    /// </summary>
    public int ErrorRingSize
    {
        // Reads the value from the wrapped JSON; the setter writes straight into it, so changes
        // show up in whatever serializes Source.
        get => GetValue<int>(ErrRingSize);
        set => Source[ErrRingSize] = value;
    }
}
