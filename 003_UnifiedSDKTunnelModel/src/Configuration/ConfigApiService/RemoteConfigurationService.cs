/*
 * Fetches named configuration documents through SdkProvider.ConfigurationProvider. A non-Ok result
 * or any exception thrown while fetching, cancellation included, gives defaults instead. Every
 * public entry point goes through GetRemoteConfigurations, which returns a dictionary with one
 * entry per requested name. Missing or errored items become empty strings, except the Hydra
 * template, which falls back to a bundled resource. ApplySdkConfiguration blocks on the sdk_config
 * fetch, parses the result and pushes backend URLs and reporting settings into the backend
 * provider and the report sender.
 */
using UnifiedSDK.Tunnel.Model.Configuration.ConfigurationItem;
using UnifiedSDK.Tunnel.Model.Reporting;
using UnifiedSDK.Tunnel.Model.Configuration.ConfigurationItem.Section;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Core.RPC.Configuration;
using UnifiedSDK.Core.Model.Configuration;
using UnifiedSDK.Core.Model.Enums;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Tunnel.Properties;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService
{
    /// <summary>
    /// This service provides the capability to fetch configuration from the backend.
    /// </summary>
    public class RemoteConfigurationService
    {
        /// <summary>
        /// These names are sent to the service and are also the keys of the result dictionaries.
        /// </summary>
        internal static class ConfigNames
        {
            public const string HydraConfigTemplate = "sdk_hydra_template";
            public const string SdkConfig = "sdk_config";
            public const string HydraFireshieldConfig = "sdk_hydra_fireshield";
            public const string ApplicationConfig = "sdk_application";
        }

        private readonly ILogger<RemoteConfigurationService> logger;

        public RemoteConfigurationService(ILogger<RemoteConfigurationService> logger)
        {
            this.logger = logger;
        }

        public void ApplySdkConfiguration(string accessToken, CancellationToken cancellationToken = default)
        {
            Check.NotNull(accessToken, nameof(accessToken));

            var reportSender = SdkProvider.GetRequiredService<IReportSender>();

            // Blocks the calling thread until the fetch finishes. Because the fetch path catches
            // its own errors, the result is the fetched JSON or an empty string.
            string sdkConfigJson = GetRemoteConfiguration(accessToken, ConfigNames.SdkConfig, cancellationToken)
                .GetAwaiter()
                .GetResult();

            // Any exception from parsing or applying is logged and swallowed, so updates already
            // made before it stay in effect.
            try
            {
                var sdkConfig = new SdkRemoteConfiguration(sdkConfigJson);

                // Temporary will only enable fallback for BackendAPI urls to avoid any unnecessary change to other services.
                if (sdkConfig.BackendUrls != null)
                {
                    // ToList parses every URL before the update, so one malformed or relative URL
                    // throws UriFormatException and no reserve addresses change.
                    var reserveAddresses = sdkConfig.BackendUrls.Select(x => new Uri(x)).ToList();
                    SdkProvider.BackendProvider.UpdateReserveBackendAddresses(reserveAddresses);
                }

                // An empty or missing topic leaves the sender's current topic unchanged.
                if(!String.IsNullOrEmpty(sdkConfig.Reporting?.Topic))
                {
                    reportSender.UpdateTopic(sdkConfig.Reporting?.Topic);
                }

                // A null reporting section or null URL list makes the comparison null, which is
                // false, so endpoints are only replaced by a non-empty list.
                if(sdkConfig.Reporting?.Urls?.Count > 0)
                {
                    // Unlike the backend list, this Select is passed on without being
                    // materialised, so each Uri is parsed when the report sender enumerates the
                    // sequence.
                    reportSender.UpdateReportEndpoints(sdkConfig.Reporting?.Urls?.Select(x => new Uri(x)));
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Unhandled exception while applying remote SDK configuration.");
            }
        }

        /// <summary>
        /// Returns required configuration files to customize behavior of the Hydra SDK.
        /// In case of any failures returns defaults.
        /// </summary>
        /// <param name="accessToken">Provides identifier of the current session. Required to get specific configuration based on the experience.</param>
        /// <param name="cancellationToken">Task cancellation token.</param>
        /// <returns>Dictionary of the fetched configuration files. Files can be empty in case of any issues in process.</returns>
        public async Task<IDictionary<string, RemoteConfiguration>> GetHydraConfigurations(string accessToken, CancellationToken cancellationToken = default)
        {
            Check.NotNull(accessToken, nameof(accessToken));

            // One request fetches both Hydra documents, and the dictionary is keyed by these two
            // names.
            var configurations = await GetRemoteConfigurations(accessToken,
                new [] { ConfigNames.HydraFireshieldConfig, ConfigNames.HydraConfigTemplate },
                cancellationToken).ConfigureAwait(false);
            return configurations;
        }

        /// <summary>
        /// Returns a configuration containing information relevant to a provider's application that utilizes Hydra SDK.
        /// In case of any failures returns defaults.
        /// </summary>
        /// <param name="accessToken">Provides identifier of the current session. Required to get specific configuration based on the experience.</param>
        /// <param name="cancellationToken">Task cancellation token.</param>
        /// <returns>Fetched configuration. Will be empty in case of any issues in the process.</returns>
        public async Task<string> GetApplicationConfiguration(string accessToken, CancellationToken cancellationToken = default)
        {
            Check.NotNull(accessToken, nameof(accessToken));

            var jsonConfiguration = await GetRemoteConfiguration(accessToken, ConfigNames.ApplicationConfig, cancellationToken)
                .ConfigureAwait(false);
            return jsonConfiguration;
        }


        internal async Task<string> GetRemoteConfiguration(string accessToken, string configName, CancellationToken cancellationToken = default)
        {
            var response = await GetRemoteConfigurations(accessToken, new [] { configName }, cancellationToken).ConfigureAwait(false);
            // The indexer cannot miss, because every returning path of GetRemoteConfigurations
            // builds one entry per requested name.
            return response[configName].Configuration;
        }

        /// <summary>
        /// Fallback used when a fetch fails. For example, for sdk_hydra_fireshield and
        /// sdk_hydra_template it gives fireshield an empty string and the template the bundled
        /// Resources.hydra text. The names must be distinct, because ToDictionary throws on
        /// duplicate keys.
        /// </summary>
        private static Dictionary<string, RemoteConfiguration> GetDefaultRemoteConfiguration(string[] configNames)
        {
            return configNames.Select(x =>
            {
                // The template name is matched case-insensitively here, while GetConfigItem
                // matches response names case-sensitively.
                var config = x.Equals(ConfigNames.HydraConfigTemplate, StringComparison.OrdinalIgnoreCase) ?
                    GetDefaultHydraConfigTemplate() : string.Empty;

                return new
                {
                    x,
                    config = new RemoteConfiguration(config),
                };
            }).ToDictionary(x => x.x, x => x.config);
        }

        private static string GetDefaultHydraConfigTemplate()
        {
            return Resources.hydra;
        }

        private async Task<IDictionary<string, RemoteConfiguration>> GetRemoteConfigurations(string accessToken, string[] configNames, CancellationToken cancellationToken = default)
        {
            Check.NotNull(accessToken, nameof(accessToken));

            try
            {
                // Only the access token and the names are sent; the parameter list is empty.
                var response = await SdkProvider.ConfigurationProvider.FetchConfigsAsync(new FetchConfigsRequest
                {
                    AccessToken = accessToken,
                    ConfigNames = configNames.ToList(),
                    Parameters = new List<ConfigRequestParameter>()
                }, cancellationToken).ConfigureAwait(false);

                // A non-Ok result discards the whole response and returns defaults for all names.
                if (response.Result != ResponseResult.Ok)
                {
                    logger.LogWarning($"Failed to fetch remote configuration. Result: {response.Result}, message: {response.Message}");
                    return GetDefaultRemoteConfiguration(configNames);
                }

                return configNames.Select(x =>
                {
                    var configItem = GetConfigItem(response.Configs, x);
                    // Parsed as cond ? (value ?? bundled template) : (value ?? empty string). A
                    // missing or errored item therefore falls back on its own, while the other
                    // names keep their fetched values.
                    var config = x.Equals(ConfigNames.HydraConfigTemplate, StringComparison.OrdinalIgnoreCase) ?
                        configItem?.Value ?? GetDefaultHydraConfigTemplate() : configItem?.Value ?? string.Empty;

                    return new
                    {
                        x,
                        config = new RemoteConfiguration(config),
                    };
                }).ToDictionary(x => x.x, x => x.config);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, "Unhandled exception while fetching remote configuration.");
                return GetDefaultRemoteConfiguration(configNames);
            }
        }

        /// <summary>
        /// Returns the first item whose name matches exactly (ordinal comparison), or null when the
        /// item is absent or carries an error code. A null Configs list makes FirstOrDefault throw,
        /// and the caller turns that into defaults.
        /// </summary>
        private Config GetConfigItem(List<Config> configurations, string configurationName)
        {
            var result = configurations.FirstOrDefault(x =>
                x.Name.Equals(configurationName, StringComparison.Ordinal));

            if (result == null)
            {
                logger.LogWarning("Could not find " + configurationName + " item in response.");
                return null;
            }

            if (result.ErrorCode != ConfigErrorCode.None)
            {
                logger.LogWarning($"{configurationName} fetch error. Error code: {result.ErrorCode}, message: {result.ErrorMessage}");
                return null;
            }

            logger.LogDebug($"Using {configurationName} with config IDs: {string.Join(", ", result.Metadata.IDs)}");

            return result;
        }
    }
}
