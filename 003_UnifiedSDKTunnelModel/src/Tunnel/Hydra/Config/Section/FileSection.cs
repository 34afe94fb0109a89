using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Provide configuration
/// </summary>
public class FileSection : ConfigPropertyBase
{
    /// <summary>
    /// Server creation time is stored as a 32-bit int.
    /// </summary>
    private const string SERVERTIMECREATED = "server_time_created";
    private const string VERSION = "version";

    /// <summary>
    ///     Initializes a new instance of the <see cref="FileSection" /> class
    /// </summary>
    public FileSection()
    {
        // Only Version is seeded; ServerTimeCreated is left absent in a new section.
        Version = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FileSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public FileSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FileSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public FileSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets the creation time according to the server that generated this response
    /// </summary>
    public int ServerTimeCreated
    {
        get => GetValue<int>(SERVERTIMECREATED);
        set => Source[SERVERTIMECREATED] = value;
    }

    /// <summary>
    ///     Gets or sets the version of this response
    /// </summary>
    public string Version
    {
        get => GetValue<string>(VERSION);
        set => Source[VERSION] = value;
    }
}
