using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

/// <summary>
///     Modules section configuration
/// </summary>
public class ModulesSection : ConfigPropertyBase
{
    /// <summary>
    /// The JSON key is spelled tranceport, matching the property name; the constant is named
    /// TRANSPORT.
    /// </summary>
    private const string TRANSPORT = "tranceport";
    private const string TUN = "tun";
    private const string VIPER = "viper";

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModulesSection" /> class
    /// </summary>
    public ModulesSection()
    {
        // Seeds all three module objects so a new modules section serializes with each key
        // present.
        Tranceport = new TranceportSection();
        Tun = new TunSection();
        Viper = new ViperSection();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModulesSection" /> class
    /// </summary>
    /// <param name="source">The source JSON directory</param>
    public ModulesSection(string source) : base(source)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModulesSection" /> class
    /// </summary>
    /// <param name="source">The source <see cref="JObject" /></param>
    public ModulesSection(JObject source) : base(source)
    {
    }

    /// <summary>
    ///     Gets or sets the Tranceport settings for this application
    /// </summary>
    public TranceportSection Tranceport
    {
        get => GetObject<TranceportSection>(TRANSPORT);
        // Assigning null stores a null token under the key.
        set => Source[TRANSPORT] = value?.Source;
    }

    /// <summary>
    ///     Gets or sets the TUN device settings
    /// </summary>
    public TunSection Tun
    {
        get => GetObject<TunSection>(TUN);
        set => Source[TUN] = value?.Source;
    }

    /// <summary>
    ///     Gets or sets the viper settings for this application
    /// </summary>
    public ViperSection Viper
    {
        get => GetObject<ViperSection>(VIPER);
        set => Source[VIPER] = value?.Source;
    }
}
