using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Default section configuration
/// </summary>
public class DefaultSection : ConfigPropertyBase
{
    /// <summary>
    /// The application resolves tunnel source and destination from these server sections.
    /// </summary>
    private const string SECTIONS = "sections";

    /// <summary>
    ///     Initializes a new instance of the <see cref="DefaultSection" /> class
    /// </summary>
    public DefaultSection()
    {
        // Seeds an empty sections array so the key is present in new JSON.
        Sections = new ConfigArray<ServersSection>();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="DefaultSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public DefaultSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="DefaultSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public DefaultSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the sections to use by this application for resolving tunnels source and destination
    /// </summary>
    public IConfigArray<ServersSection> Sections
    {
        get => GetArray<ServersSection>(SECTIONS);
        set => Source[SECTIONS] = ToJson(value);
    }
}
