/*
 * Chooses the address configuration for the tunnel network interface. It builds a candidate from
 * the adapter settings, taking each missing part from the defaults, and reads the configuration
 * last saved as JSON at the configured path. It then passes one of the two to IPAddressManager for
 * a final check and saves the result when it differs from the stored one. Any exception along the
 * way is logged, the default configuration is returned, and nothing is saved.
 */
using Newtonsoft.Json;
using System.IO;
using System;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.JsonConverters;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.ConfigurationManager
{
    internal sealed class NetworkInterfaceConfigurationManager
    {
        private readonly ILogger<NetworkInterfaceConfigurationManager> logger;
        private readonly SdkConfiguration configuration;

        public NetworkInterfaceConfigurationManager(SdkConfiguration configuration, ILogger<NetworkInterfaceConfigurationManager> logger)
        {
            this.logger = logger;
            this.configuration = configuration;
        }

        internal NetworkInterfaceConfiguration SuggestNetworkInterfaceConfiguration(AdapterConfiguration adapterConfig)
        {
            try
            {
                // Each field falls back on its own, so an adapter with addresses but no mask keeps
                // its addresses and takes only the default prefix length. A null adapterConfig
                // yields the full default.
                var initialConfiguration = new NetworkInterfaceConfiguration
                {
                    LocalAddress = adapterConfig?.LocalAddress ?? NetworkInterfaceConfiguration.Default.LocalAddress,
                    RemoteAddress = adapterConfig?.RemoteAddress ?? NetworkInterfaceConfiguration.Default.RemoteAddress,
                    PrefixLength = adapterConfig?.NetworkMask != null
                        ? SubnetMaskConverter.CountPrefixLength(adapterConfig.NetworkMask.GetAddressBytes())
                        : NetworkInterfaceConfiguration.Default.PrefixLength
                };

                logger.LogDebug($"Initial configuration: {initialConfiguration}");

                // Null when no file has been saved yet.
                var lastUsedConfiguration = GetLastUsedConfiguration();

                // When the fresh candidate and the stored configuration compare unequal, the
                // candidate is checked; otherwise the stored one is. On a first run the stored
                // value is null, so the candidate is used.
                var suggestedConfiguration = IPAddressManager.CheckIfNeedToGetAvailableNetworkInterfaceConfiguration(
                    initialConfiguration != lastUsedConfiguration ? initialConfiguration : lastUsedConfiguration);

                logger.LogDebug($"Suggestion configuration: {suggestedConfiguration}");

                // Writes only when the result differs from what was read, which avoids rewriting
                // an unchanged file.
                if (suggestedConfiguration != lastUsedConfiguration)
                {
                    logger.LogDebug("Save suggestion configuration.");
                    Save(suggestedConfiguration);
                }

                return suggestedConfiguration;
            }
            catch (Exception exception)
            {
                // Catches failures from reading or parsing the stored file, from the address
                // check, and from saving. Each of them ends in the default configuration.
                logger.LogError(exception, "An error occurred during suggesting network interface configuration. Take default configuration.");

                return NetworkInterfaceConfiguration.Default;
            }
        }

        private void Save(NetworkInterfaceConfiguration networkInterfaceConfiguration)
        {
            // Uses the same IPAddressConverter as GetLastUsedConfiguration. The two settings must
            // stay in step, or saved addresses will not read back.
            var data = JsonConvert.SerializeObject(networkInterfaceConfiguration,
                                        new JsonSerializerSettings
                                        {     
                                            Converters =
                                            {                        
                                                new IPAddressConverter()
                                            }
                                        });
            FileStorage.Save(configuration.AdapterConfigurationPath, data);
        }

        private NetworkInterfaceConfiguration GetLastUsedConfiguration()
        {
            // A missing file means there is no earlier configuration and returns null. Malformed
            // content throws, and the caller catches it.
            if (!File.Exists(configuration.AdapterConfigurationPath))
            {
                return null;
            }

            string data = File.ReadAllText(configuration.AdapterConfigurationPath);

            return JsonConvert.DeserializeObject<NetworkInterfaceConfiguration>(data,
                new JsonSerializerSettings
                {
                    Converters =
                    {
                        new IPAddressConverter()
                    }
                });
        }
    }
}
