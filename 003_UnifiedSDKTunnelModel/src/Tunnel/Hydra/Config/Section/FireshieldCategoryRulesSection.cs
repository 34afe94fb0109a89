using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Fireshield category rules section configuration
/// </summary>
internal sealed class FireshieldCategoryRulesSection : ConfigPropertyBase
{
    private const string CATEGORY = "category";
    /// <summary>
    /// Each rule pairs a category name with a file.
    /// </summary>
    private const string FILE = "file";

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldCategoryRulesSection" /> class
    /// </summary>
    public FireshieldCategoryRulesSection()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldCategoryRulesSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public FireshieldCategoryRulesSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FireshieldCategoryRulesSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public FireshieldCategoryRulesSection(JObject source) : base(source)
    {
    }

    /// <summary>
    /// Reads and writes the category key of the underlying JSON.
    /// </summary>
    public string Category
    {
        get => GetValue<string>(CATEGORY);
        set => Source[CATEGORY] = value;
    }

    public string File
    {
        get => GetValue<string>(FILE);
        set => Source[FILE] = value;
    }
}
