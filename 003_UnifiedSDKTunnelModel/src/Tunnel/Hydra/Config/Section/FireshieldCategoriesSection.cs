using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Fireshield categories section configuration
/// </summary>
public class FireshieldCategoriesSection : ConfigPropertyBase
{
    private const string CATEGORY = "category";
    private const string TYPE = "type";
    /// <summary>
    /// DstIp is not seeded by the parameterless constructor, unlike Category and Type.
    /// </summary>
    private const string DSTIP = "dst-ip";

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldCategoriesSection" /> class
    /// </summary>
    public FireshieldCategoriesSection()
    {
        // Seeds empty category and type so both keys exist in new JSON.
        Category = string.Empty;
        Type = string.Empty;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldCategoriesSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public FireshieldCategoriesSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldCategoriesSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public FireshieldCategoriesSection(JObject source) : base(source)
    {
    }

    public string Category
    {
        get => GetValue<string>(CATEGORY);
        set => Source[CATEGORY] = value;
    }

    public string Type
    {
        get => GetValue<string>(TYPE);
        set => Source[TYPE] = value;
    }

    public string DstIp
    {
        get => GetValue<string>(DSTIP);
        set => Source[DSTIP] = value;
    }
}
