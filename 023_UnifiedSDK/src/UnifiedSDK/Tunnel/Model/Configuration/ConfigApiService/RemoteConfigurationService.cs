/*
 * Fetches named configuration strings through the SDK's configuration provider, then either
 * returns them or applies them to other SDK services. Every public method goes through
 * FetchRemoteConfigurationsAsync, which sends one request for a list of names and builds a
 * dictionary keyed by exactly those names. A non-success result or a caught exception yields
 * default values instead of an error. A missing or errored entry becomes an empty string, except
 * XRayConfiguration, which falls back to JSON embedded in the assembly.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model.Configuration;
using UnifiedSDK.Core.RPC.Configuration;
using UnifiedSDK.Tunnel.Model.Reporting;

namespace UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService
{
    /// <summary>
    /// Provides methods to fetch remote configurations from the backend server.
    /// </summary>
    public class RemoteConfigurationService
    {
        private readonly ILogger<RemoteConfigurationService> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteConfigurationService"/> class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        public RemoteConfigurationService(ILogger<RemoteConfigurationService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Applies the SDK configuration from the backend server.
        /// </summary>
        /// <param name="accessToken">The access token for authentication.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void ApplySdkConfiguration(string accessToken, CancellationToken cancellationToken = default)
        {
            Guard.ArgumentNotNullOrEmpty(accessToken, nameof(accessToken));

            var reportService = SdkProvider.GetService<IReportSender>();
            // Blocks on the async fetch. A failed fetch produces an empty string rather than an
            // exception, so the SDKConfiguration constructor below receives that empty string.
            var sdkConfigurationJson = FetchRemoteConfigurationAsync(accessToken, "SDKConfiguration", cancellationToken).GetAwaiter().GetResult();

            // A failure while parsing the configuration or building any Uri is logged and
            // swallowed. Updates already made before the failure stay applied, and the later ones
            // are skipped.
            try
            {
                var sdkConfiguration = new SDKConfiguration(sdkConfigurationJson);

                if (sdkConfiguration.BackendUrls != null)
                {
                    // Each string goes through new Uri, so a single malformed entry throws and the
                    // whole reserve list is left unchanged.
                    var backendUrl = (from url in sdkConfiguration.BackendUrls
                                      select new Uri(url))
                                      .ToList();

                    SdkProvider.BackendProvider.UpdateReserveBackendAddresses(backendUrl);
                }

                // The topic is only replaced when the new value is non-empty, so an empty or
                // missing topic keeps the current one.
                if (!string.IsNullOrEmpty(sdkConfiguration.Reporting?.Topic))
                {
                    reportService.UpdateTopic(sdkConfiguration.Reporting?.Topic);
                }

                // Null-propagation makes a null Reporting or Urls compare as false, so endpoints
                // are only updated when at least one URL is present.
                if (sdkConfiguration.Reporting?.Urls?.Count > 0)
                {
                    reportService.UpdateReportEndpoints(sdkConfiguration.Reporting?.Urls?.Select(x => new Uri(x)));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to deserialize SDK configuration from JSON");
            }
        }

        /// <summary>
        /// Fetches hydra configurations using the specified access token.
        /// </summary>
        /// <param name="accessToken">The access token for fetching configurations.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A dictionary of configuration names and their corresponding configurations.</returns>
        public async Task<IDictionary<string, RemoteConfiguration>> GetHydraConfigurations(string accessToken, CancellationToken cancellationToken = default)
        {
            Guard.ArgumentNotNullOrEmpty(accessToken, nameof(accessToken));

            // Both names are requested in a single call. On failure, both keys are still present,
            // each with an empty configuration.
            return await FetchRemoteConfigurationsAsync(accessToken, new[] { "SDKConfiguration", "Default" }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches application configuration.
        /// </summary>
        /// <param name="accessToken">The access token for fetching the configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The application configuration.</returns>
        public async Task<string> GetApplicationConfiguration(string accessToken, CancellationToken cancellationToken = default)
        {
            Guard.ArgumentNotNullOrEmpty(accessToken, nameof(accessToken));

            // The fetch substitutes the embedded default when the server returns nothing usable
            // for this name. The result is empty only if that embedded JSON is empty.
            var xrayConfig = await FetchRemoteConfigurationAsync(accessToken, "XRayConfiguration", cancellationToken).ConfigureAwait(false);
            return xrayConfig;
        }

        internal async Task<string> FetchRemoteConfigurationAsync(string accessToken, string configName, CancellationToken cancellationToken = default)
        {
            var result = await FetchRemoteConfigurationsAsync(accessToken, new[] { configName }, cancellationToken).ConfigureAwait(false);
            // The indexer cannot miss, because the dictionary is keyed by the requested names,
            // which include configName.
            return result[configName].Configuration;
        }

        private async Task<IDictionary<string, RemoteConfiguration>> FetchRemoteConfigurationsAsync(string accessToken, string[] configNames, CancellationToken cancellationToken = default)
        {
            Guard.ArgumentNotNullOrEmpty(accessToken, nameof(accessToken));

            try
            {
                FetchConfigsResponse response = await SdkProvider.ConfigurationProvider.FetchConfigsAsync(new FetchConfigsRequest()
                {
                    AccessToken = accessToken,
                    ConfigNames = configNames.ToList(),
                    Parameters = new List<ConfigRequestParameter>()
                }, cancellationToken).ConfigureAwait(false);

                // A non-success response is not an exception, so it is logged with its message and
                // answered with defaults here.
                if (response.Result != UnifiedSDK.Core.Model.Enums.ResponseResult.Success)
                {
                    _logger.LogWarning($"[RemoteConfigurationService] Failed to fetch configurations. Result: {response.Result}, Message: {response.Message}");
                    return GetDefaultConfigurations(configNames);
                }

                var configurations = configNames
                    .Select(x =>
                    {
                        var config = GetConfigurationValue(response.Configs, x);
                        // The name is matched case-insensitively here, but GetConfigurationValue
                        // matches response entries ordinally. A request for "xrayconfiguration"
                        // therefore gets the XRay fallback, yet it only finds a server entry
                        // spelled exactly that way.
                        var value = x.Equals("XRayConfiguration", StringComparison.OrdinalIgnoreCase)
                            ? config?.Value ?? GetDefaultXRayConfiguration()
                            : config?.Value ?? string.Empty;
                        return new { x, config = new RemoteConfiguration(value) };
                    })
                    .ToDictionary(x => x.x, x => x.config);

                return configurations;
            }
            catch (Exception ex)
            {
                // This also catches OperationCanceledException, so cancellation returns defaults
                // instead of propagating. An exception from GetDefaultConfigurations, such as a
                // missing embedded resource, escapes from here.
                _logger.LogWarning(ex, $"[RemoteConfigurationService] Error while fetching configurations.");
                return GetDefaultConfigurations(configNames);
            }
        }

        /// <summary>
        /// Builds the same fallback as the success path applies per entry: the embedded JSON for
        /// XRayConfiguration and an empty string for every other name.
        /// </summary>
        private static Dictionary<string, RemoteConfiguration> GetDefaultConfigurations(string[] configNames)
        {
            return configNames.Select(x => new { x, config = new RemoteConfiguration(x.Equals("XRayConfiguration", StringComparison.OrdinalIgnoreCase) ? GetDefaultXRayConfiguration() : string.Empty) })
                                .ToDictionary(x => x.x, x => x.config);
        }

        private static string GetDefaultXRayConfiguration()
        {
            // The resource is read from the assembly on every call, with no caching. The name must
            // match the manifest name of the embedded JSON file.
            var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService.XRayConfiguration.json");
            if (resourceStream == null)
            {
                throw new InvalidOperationException("Embedded resource 'UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService.XRayConfiguration.json' not found.");
            }

            // Disposing the StreamReader also disposes the resource stream it wraps.
            using (var reader = new System.IO.StreamReader(resourceStream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns null for an absent or errored entry, and the caller turns null into a fallback
        /// value. If the response repeats a name, the first match wins.
        /// </summary>
        private Config GetConfigurationValue(List<Config> configs, string configName)
        {
            var config = configs.FirstOrDefault(x => x.Name.Equals(configName, StringComparison.Ordinal));
            if (config == null)
            {
                _logger.LogWarning($"{nameof(FetchRemoteConfigurationAsync)}: Configuration '{configName}' not found in response.");
                return null;
            }

            if (config.ErrorCode != ConfigErrorCode.None)
            {
                _logger.LogWarning($"{nameof(FetchRemoteConfigurationAsync)}: Configuration '{configName}' has error code {config.ErrorCode} with message: {config.ErrorMessage}");
                return null;
            }

            // Reads Metadata.IDs even when debug logging is off, so a null Metadata throws here.
            // That exception sends the whole request down the caller's catch path, and every name
            // gets its default.
            _logger.LogDebug($"{nameof(FetchRemoteConfigurationAsync)}: Configuration '{configName}' received. Metadata IDs: {string.Join(",", config.Metadata.IDs)}");

            return config;
        }
    }
}
