using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Fireshield domains section configuration
/// </summary>
internal sealed class FireshieldDomainsSection : ConfigPropertyBase
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldDomainsSection" /> class
    /// </summary>
    public FireshieldDomainsSection()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldDomainsSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public FireshieldDomainsSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldDomainsSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public FireshieldDomainsSection(JObject source) : base(source)
    {
    }
}
