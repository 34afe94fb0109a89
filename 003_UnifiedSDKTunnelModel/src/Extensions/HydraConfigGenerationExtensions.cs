/*
 * Fills a Hydra configuration from tunnel start parameters. First it creates any missing nested
 * sections and writes the auth string, hash and app version. It takes routes from the credentials
 * only when the config has none, then sets session section delays by route count. Patches then
 * apply in order: multi-hop proxies, the provided base64 patch, then Fireshield. The passed config
 * is mutated and may be replaced by a patcher's return value, so callers must use the returned
 * object.
 */
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;

namespace UnifiedSDK.Tunnel.Model.Extensions;

internal static class HydraConfigGenerationExtensions
{
    internal static HydraConfiguration ToHydraConfig(this IStartHydraTunnelParameters parameters,
        SdkConfiguration serviceConfig,       
        HydraConfiguration config,
        FireshieldService fireshield,
        string provideConfigPatch,
        ILogger logger)
    {
        // Missing sections are created so later assignments never hit null; sections already
        // present are kept with their contents.
        config.Modules ??= new ModulesSection();
        config.Modules.Tranceport ??= new TranceportSection();
        config.Sd ??= new SdSection();
        config.Sd.Routes ??= new RoutesSection();
        config.Sd.Routes.Default ??= new DefaultSection();
        config.Sd.Session ??= new SessionSection();
        config.Sd.Session.Start ??= new StartSection();
        config.Modules.Viper ??= new ViperSection();
        config.Modules.Viper.DnsProxy ??= new DnsProxySection();

        // A null Hash keeps any hash already in the config, whereas the password is always copied.
        if (parameters.Hash != null)
        {
            config.Modules.Tranceport.Hash = parameters.Hash;
        }

        config.Modules.Tranceport.AuthString = parameters.Password;
        
        // Replaces any existing DNS proxy rules with a single default rule.
        config.Modules.Viper.DnsProxy.ProxyRules = new ConfigArray<ProxyRuleSection>()
        {
            ProxyRuleSection.CreateDefaultSection()
        };

        // The app version is converted to an integer form and stored as its decimal string.
        config.Modules.Tranceport.Version = Int32VersionSerializer.ToInt32(SdkProvider.AppVersion).ToString();

        var sections = config.Sd.Routes.Default?.Sections;

        // Credentials supply routes only when the default route has no sections. An explicit
        // server list takes precedence over HydraRoutesJson.
        if (sections == null || sections.Count == 0)
        {
            if (parameters.Credentials.Servers != null && parameters.Credentials.Servers.Count > 0)
            {
                config.Sd.Routes.Default.Sections = GetServers(parameters.Credentials);
            }
            else if (parameters.Credentials.HydraRoutesJson != null)
            {
                // The routes JSON is patched into Routes.Source, not into the default sections, so
                // it does not change the count checked below.
                ConfigPatcher.PatchObject(config.Sd.Routes.Source, 
                    parameters.Credentials.HydraRoutesJson, logger);
            }
        }
                
        // This runs after routes are filled, so servers from GetServers count. Three servers give
        // {2000, 4000}; zero or one section, or null sections, give {4000, 8000}.
        config.Sd.Session.Start.MinMaxDelayNextSection = config.Sd.Routes.Default?.Sections?.Count > 1
            ? new ConfigArray<int>()
            {
                2000, 
                4000
            }
            : new ConfigArray<int>()
            {
                4000,
                8000
            };

        // The multi-hop patch is applied only when proxy servers are listed.
        if (parameters.Credentials.ProxyServers.Count > 0)
        {
            config = ConfigPatcher.PatchMultiHopConfig(config, parameters.Credentials.ProxyServers, logger);            
        }

        // Each patcher receives the previous result. The provided patch runs after multi-hop, and
        // Fireshield runs last using the SDK's data path.
        config = ConfigPatcher.PatchBase64Config(config, provideConfigPatch, logger);

        config = ConfigPatcher.PatchFireshieldConfig(config, fireshield, serviceConfig.FireshieldDataPath, logger);

        return config;
    }

    /// <summary>
    /// Produces one ServersSection per credential server. Each holds a single descriptor with the
    /// server's one address and the SNI tag "default".
    /// </summary>
    private static ConfigArray<ServersSection> GetServers(Credentials credentials)
    {
        ConfigArray<ServersSection> result = new();
        foreach (var server in credentials.Servers)
        {
            ConfigArray<ServerDescriptorSection> ipArray = new ConfigArray<ServerDescriptorSection>()
            {
                new()
                {
                    // The server name is written both to the descriptor and to its labels.
                    Name = server.Name,
                    Ips = new ConfigArray<string> { server.Address },
                    SniTag = new ConfigArray<string> { "default" },
                    Labels = new ServerLabelsSection
                    {
                        Country = server.Labels?.Country ?? server.Country,
                        City = server.Labels?.City,
                        State = server.Labels?.State,
                        Name = server.Name
                    }
                }
            };

            ServersSection newServer = new()
            {
                ServerDescriptors = ipArray
            };
            
            result.Add(newServer);
        }

        return result;
    }

}
