/*
 * Exposes the categorization block of a Hydra config as typed properties over a JSON object held
 * by the base class. Each getter reads one hyphenated key through the base helpers, and each
 * setter writes straight back to Source, so that object is the single store and serializes as is.
 * CreateDefaultSection builds a starting block with cache, whitelist and nested scan-stats values
 * already filled in.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Categorization section configuration
/// </summary>
internal sealed class CategorizationSection : ConfigPropertyBase
{
    /// <summary>
    /// These key strings are the exact JSON property names; they use hyphens, unlike the underscore
    /// keys of the pool and backend sections.
    /// </summary>
    private const string SERVICEENABLED = "service-enabled";
    private const string SERVICES = "services";
    private const string WHITELISTSIZE = "whitelist-size";
    private const string CATEGCACHESIZE = "categ-cache-size";
    private const string CATEGCACHETIMEOUT = "categ-cache-timeout";
    private const string CATEGREQUESTTIMEOUT = "categ-request-timeout";
    private const string SCANNEDCONNSSTATS = "scanned-conns-stats";
    private const string CATEGORIES = "categories";
    private const string CATEGORYRULES = "category-rules";

    /// <summary>
    ///     Initializes a new instance of the <see cref="CategorizationSection" /> class
    /// </summary>
    public CategorizationSection()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="CategorizationSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public CategorizationSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="CategorizationSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public CategorizationSection(JObject source) : base(source)
    {
    }

    /// <summary>
    /// Held as an int rather than a bool, so the stored JSON value is a number.
    /// </summary>
    public int ServiceEnabled
    {
        get => GetValue<int>(SERVICEENABLED);
        set => Source[SERVICEENABLED] = value;
    }

    public IConfigArray<string> Services
    {
        get => GetStringArray(SERVICES);
        // ToJson turns the wrapper array into a JSON value before storing, so Source never holds
        // the wrapper object itself.
        set => Source[SERVICES] = ToJson(value);
    }

    public int WhitelistSize
    {
        get => GetValue<int>(WHITELISTSIZE);
        set => Source[WHITELISTSIZE] = value;
    }

    public int CategCacheSize
    {
        get => GetValue<int>(CATEGCACHESIZE);
        set => Source[CATEGCACHESIZE] = value;
    }

    public int CategCacheTimeout
    {
        get => GetValue<int>(CATEGCACHETIMEOUT);
        set => Source[CATEGCACHETIMEOUT] = value;
    }

    public int CategRequestTimeout
    {
        get => GetValue<int>(CATEGREQUESTTIMEOUT);
        set => Source[CATEGREQUESTTIMEOUT] = value;
    }

    public ScannedConnsStatsSection ScannedConnsStats
    {
        get => GetObject<ScannedConnsStatsSection>(SCANNEDCONNSSTATS);
        // A null value stores JSON null under the key rather than removing the key.
        set => Source[SCANNEDCONNSSTATS] = value?.Source;
    }

    public IConfigArray<FireshieldCategoriesSection> Categories
    {
        get => GetArray<FireshieldCategoriesSection>(CATEGORIES);
        set => Source[CATEGORIES] = ToJson(value);
    }

    public IConfigArray<FireshieldCategoryRulesSection> CategoryRules
    {
        get => GetArray<FireshieldCategoryRulesSection>(CATEGORYRULES);
        set => Source[CATEGORYRULES] = ToJson(value);
    }

    /// <summary>
    /// Only the whitelist size, the three cache and request values and the scan-stats child are
    /// set; ServiceEnabled, Services, Categories and CategoryRules stay absent, because the
    /// parameterless constructor writes no keys.
    /// </summary>
    public static CategorizationSection CreateDefaultSection()
    {
        return new CategorizationSection
        {
            WhitelistSize = 10000,
            CategCacheSize = 1000,
            CategCacheTimeout = 30,
            CategRequestTimeout = 3000,
            ScannedConnsStats = ScannedConnsStatsSection.CreateDefaultSection()
        };
    }
}
