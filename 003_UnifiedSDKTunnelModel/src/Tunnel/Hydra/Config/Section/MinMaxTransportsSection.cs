using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Min max section configuration
/// </summary>
public class MinMaxTransportsSection : ConfigPropertyBase
{
    /// <summary>
    /// Both bounds are integer arrays, not single numbers.
    /// </summary>
    private const string MAX = "max";
    private const string MIN = "min";

    /// <summary>
    ///     Initializes a new instance of the <see cref="MinMaxTransportsSection" /> class
    /// </summary>
    public MinMaxTransportsSection()
    {
        // Seeds both arrays empty so new JSON carries the max and min keys.
        Max = new ConfigArray<int>();
        Min = new ConfigArray<int>();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="MinMaxTransportsSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public MinMaxTransportsSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="MinMaxTransportsSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public MinMaxTransportsSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the maximum number of transports a file is rolled against
    /// </summary>
    public IConfigArray<int> Max
    {
        // The getter reads the key as an int array; the setter replaces it whole.
        get => GetIntArray(MAX);
        set => Source[MAX] = ToJson(value);
    }

    /// <summary>
    ///     Gets or sets the minimum number of transports a file is rolled against
    /// </summary>
    public IConfigArray<int> Min
    {
        get => GetIntArray(MIN);
        set => Source[MIN] = ToJson(value);
    }
}
