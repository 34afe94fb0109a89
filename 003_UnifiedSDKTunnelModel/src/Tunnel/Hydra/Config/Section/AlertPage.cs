using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     AlertPage section configuration
/// </summary>
internal sealed class AlertPage : ConfigPropertyBase
{
    private const string DOMAIN = "domain";
    private const string PATH = "path";

    /// <summary>
    ///     Initializes a new instance of the <see cref="AlertPage" /> class
    /// </summary>
    public AlertPage()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="AlertPage" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public AlertPage(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="AlertPage" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public AlertPage(JObject source) : base(source)
    {
    }

    /// <summary>
    /// Setter stores the value in the underlying JSON under the domain key.
    /// </summary>
    internal string Domain
    {
        get => GetValue<string>(DOMAIN);
        set => Source[DOMAIN] = value;
    }

    /// <summary>
    /// Setter stores the value in the underlying JSON under the path key.
    /// </summary>
    internal string Path
    {
        get => GetValue<string>(PATH);
        set => Source[PATH] = value;
    }
}
