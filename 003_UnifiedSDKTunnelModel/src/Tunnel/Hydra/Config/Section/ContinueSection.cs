using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Continue section configuration
/// </summary>
public class ContinueSection : ConfigPropertyBase
{
    private const string FUZZ = "fuzz";
    private const string MINMAXTRANSPORTS = "min_max_transports";
    /// <summary>
    /// The constant name is spelled PRECENT but the JSON key it maps to is
    /// percent_new_transports_per_file.
    /// </summary>
    private const string PRECENTNEWTRANSPORTSPERFILE = "percent_new_transports_per_file";

    /// <summary>
    ///     Initializes a new instance of the <see cref="ContinueSection" /> class
    /// </summary>
    public ContinueSection()
    {
        // Seeds a nested min/max object so the key exists with two empty arrays.
        MinMaxTransports = new MinMaxTransportsSection();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ContinueSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public ContinueSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ContinueSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public ContinueSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets adds some randomization to the process to avoid all clients immediately pounding the server
    /// </summary>
    public int Fuzz
    {
        get => GetValue<int>(FUZZ);
        set => Source[FUZZ] = value;
    }

    /// <summary>
    ///     Gets or sets the maximum and minimum number of transports to validate as a sampled list
    /// </summary>
    public MinMaxTransportsSection MinMaxTransports
    {
        get => GetObject<MinMaxTransportsSection>(MINMAXTRANSPORTS);
        // Stores the nested section's own JObject, so later edits to that instance change this
        // section too.
        set => Source[MINMAXTRANSPORTS] = value?.Source;
    }

    /// <summary>
    ///     Gets or sets the percent new transports per file
    /// </summary>
    public int PercentNewTransportsPerFile
    {
        get => GetValue<int>(PRECENTNEWTRANSPORTSPERFILE);
        set => Source[PRECENTNEWTRANSPORTSPERFILE] = value;
    }
}
