/*
 * Serves named configuration values from a local cache and falls back to an authenticated backend
 * fetch. Each request first gets app and SDK version parameters added. Each name is then
 * classified as fresh, expired or uncached, using a key built from name, carrier, device and
 * parameters. If any name is uncached, one awaited backend call covers the uncached and expired
 * names, while a request with only expired names returns stale values and refreshes them in the
 * background. Backend replies update the shared TTL and write or drop cache entries, and an error
 * item is swapped for the stale cached copy where that copy has a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model.Configuration;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Configuration;
using UnifiedSDK.ServiceDiscovery;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Configuration
{
    public sealed class ConfigurationProvider
    {
        private static class ParameterKeys
        {
            public const string AppVersion = "app_version";
            public const string SdkVersion = "sdk_version";
        }

        private readonly ILogger logger;
        private readonly ConfigurationCache cache;
        private readonly ConfigurationBackendService configurationBackendService;
        private readonly ConfigurationAuthenticationService configurationAuthenticationService;

        /// <summary>
        /// Guards cacheTtl because a background refresh started from FetchConfigsAsync can write
        /// the TTL while another request reads it.
        /// </summary>
        private readonly object cacheTtlLockObject = new();

        private bool initialized;

        /// <summary>
        /// Starting TTL until the first successful backend response replaces it through CacheTtl;
        /// 15 minutes lies inside the 60 second to 24 hour clamp range.
        /// </summary>
        private TimeSpan cacheTtl = TimeSpan.FromMinutes(15);

        internal ConfigurationProvider(ILogger<ConfigurationProvider> logger, ConfigurationCache configurationCache, ConfigurationBackendService configurationBackendService, ConfigurationAuthenticationService configurationAuthenticationService)
        {
            this.logger = logger;
            cache = configurationCache;
            this.configurationBackendService = configurationBackendService;
            this.configurationAuthenticationService = configurationAuthenticationService;
        }

        /// <summary>
        /// Every write is clamped first, and is only logged and stored when it differs from the
        /// current value. One TTL applies to all configs, so the latest response also decides
        /// expiry for entries cached earlier.
        /// </summary>
        private TimeSpan CacheTtl
        {
            get { lock (cacheTtlLockObject) return cacheTtl; }
            set
            {
                value = ClampTtl(value);
                lock (cacheTtlLockObject)
                    if (cacheTtl != value)
                    {
                        logger.LogDebug("Setting TTL to " + value);
                        cacheTtl = value;
                    }
            }
        }


        /// <summary>
        /// Loads the persisted cache and sets the flag that CheckInitialized tests; FetchConfigs
        /// and ResetConfigs throw NotInitializedException until this has run.
        /// </summary>
        public void Initialize()
        {
            cache.Load("YOUR_PROJECT_ID");
            initialized = true;
        }

        /// <summary>
        /// Drops every cached config and the cached auth token, so the next request classifies
        /// every name as uncached and the backend call must obtain a token again.
        /// </summary>
        public void ResetConfigs()
        {
            CheckInitialized();
            logger.LogDebug("Reset configs requested.");
            cache.Clear();
            configurationAuthenticationService.ResetCachedToken();
        }

        public FetchConfigsResponse FetchConfigs(FetchConfigsRequest request, CancellationToken cancellationToken = default)
        {
            CheckInitialized();
            return FetchConfigsAsync(request, cancellationToken).GetAwaiter().GetResult();
        }
        
        public async Task<FetchConfigsResponse> FetchConfigsAsync(FetchConfigsRequest request, CancellationToken cancellationToken = default)
        {
            logger.LogDebug("Configs requested: " + string.Join(", ", request.ConfigNames.ToArray()) + "; "
                + string.Join(", ", request.Parameters.Select(x => x.ToString()).ToArray()));

            ServiceDiscoveryOperationContext operationContext = new(SdkProvider.SdkVersion, SdkProvider.AppVersion, SdkProvider.CarrierId, SdkProvider.DeviceId);

            // Parameters are part of every cache key, so the same enriched list is used for
            // lookups, for the backend fetch and for writing fetched values back.
            List<ConfigRequestParameter> parameters = AddRequiredConfigRequestParameters(request.Parameters, operationContext);

            ClassifyRequestedConfigs(request.ConfigNames, parameters, operationContext, 
                out List<Config> validCachedConfigs,
                out List<Config> expiredCachedConfigs,
                out List<string> nonCachedConfigNames);

            logger.LogDebug($"Configs classified. Valid: {string.Join(", ", validCachedConfigs.Select(x => x.Name).ToArray())}; Expired: {String.Join(", ", expiredCachedConfigs.Select(x => x.Name).ToArray())}; Non-cached: {string.Join(", ", nonCachedConfigNames.ToArray())}");

            // Each requested name lands in exactly one list, so this is a consistency check; a
            // duplicated name is classified once per occurrence and still passes.
            if (validCachedConfigs.Count + expiredCachedConfigs.Count + nonCachedConfigNames.Count != request.ConfigNames.Count)
                throw new InvalidOperationException("Requested and classified configs count mismatch.");

            List<Config> result = new(validCachedConfigs);

            if (nonCachedConfigNames.Count != 0)
            {
                // Uncached names go out as bare configs with empty metadata, while expired ones
                // carry their cached metadata, which lets the backend answer VersionDidNotChange
                // for them.
                IEnumerable<Config> requestConfigs = nonCachedConfigNames.Select(x => new Config { Name = x, Metadata = new ConfigMetadata { } }).Concat(expiredCachedConfigs);

                // Expired names join the awaited call here, so a request with at least one
                // uncached name always tries the backend before returning expired values.
                IEnumerable<Config> fetchedConfigs = await FetchAndCacheConfigsFromBackend(request.AccessToken, operationContext, requestConfigs, parameters, cancellationToken).ConfigureAwait(false);

                // Error items for expired names are replaced by their cached copy here; a name
                // occurring twice in requestConfigs makes the ToDictionary inside
                // FilterConfigErrors throw ArgumentException.
                result.AddRange(FilterConfigErrors(requestConfigs, fetchedConfigs));
            }
            else if (expiredCachedConfigs.Count != 0)
            {
                // Expired values are returned at once while the refresh runs unawaited with
                // CancellationToken.None, so caller cancellation cannot abort it; its result is
                // discarded and failures are only logged inside FetchAndCacheConfigsFromBackend.
                _ = Task.Run(() => FetchAndCacheConfigsFromBackend(request.AccessToken, operationContext, expiredCachedConfigs, parameters, CancellationToken.None), CancellationToken.None);
                result.AddRange(expiredCachedConfigs);
            }

            // Fails when the backend returned a different number of items than were sent, since
            // FilterConfigErrors yields one config per backend item.
            if (result.Count != request.ConfigNames.Count)
                throw new InvalidOperationException("Requested and resulted configs count mismatch.");

            return new FetchConfigsResponse(MethodResponse.OK)
            {
                Configs = result
            };
        }

        private static ConfigurationCacheKey GetCacheKey(string configName, ServiceDiscoveryOperationContext operationContext, IEnumerable<ConfigRequestParameter> parameters)
        {
            return new ConfigurationCacheKey(configName, operationContext.CarrierId, operationContext.DeviceId, parameters);
        }

        /// <summary>
        /// Yields one config per backend item, matched to the request by ordinal name; an item with
        /// an unrequested name throws. Example: expired cached config A with a Value is sent and
        /// the backend answers A with InternalError, so the cached A is yielded; a requested entry
        /// with a null Value keeps the error item.
        /// </summary>
        private static IEnumerable<Config> FilterConfigErrors(IEnumerable<Config> requestedConfigs, IEnumerable<Config> resultConfigs)
        {
            var requestedConfigsByNames = requestedConfigs.ToDictionary(x => x.Name, StringComparer.Ordinal);
            foreach (Config resultConfig in resultConfigs)
            {
                if (!requestedConfigsByNames.TryGetValue(resultConfig.Name, out Config requestedConfig))
                    throw new InvalidOperationException("Cannot find the config name in the request: " + resultConfig.Name);
                if (resultConfig.ErrorCode != ConfigErrorCode.None && requestedConfig.ErrorCode == ConfigErrorCode.None && requestedConfig.Value != null)
                    yield return requestedConfig;
                else
                    yield return resultConfig;
            }
        }

        /// <summary>
        /// Copies the caller's parameters and forces app_version and sdk_version from the operation
        /// context: the first caller entry with the same ordinal key is removed and the forced
        /// value is appended at the end.
        /// </summary>
        private static List<ConfigRequestParameter> AddRequiredConfigRequestParameters(IEnumerable<ConfigRequestParameter> parameters, ServiceDiscoveryOperationContext operationContext)
        {
            var result = parameters.ToList();
            void AddParameter(string key, string value)
            {
                var parameter = new ConfigRequestParameter(key, value);
                int existingParameterIndex = result.FindIndex(x => x.Key.Equals(key, StringComparison.Ordinal));
                if (existingParameterIndex != -1)
                    result.RemoveAt(existingParameterIndex);
                result.Add(parameter);
            }
            AddParameter(ParameterKeys.AppVersion, operationContext.AppVersion.ToString(3));
            AddParameter(ParameterKeys.SdkVersion, operationContext.SdkVersion.ToString(3));
            return result;
        }

        /// <summary>
        /// Keeps the backend-supplied TTL between 60 seconds and 24 hours: 30 seconds becomes 60
        /// seconds, 48 hours becomes 24 hours, and 10 minutes passes unchanged.
        /// </summary>
        private TimeSpan ClampTtl(TimeSpan input)
        {
            TimeSpan min = TimeSpan.FromSeconds(60);
            TimeSpan max = TimeSpan.FromHours(24);
            TimeSpan result = input;
            if (input < min)
                result = min;
            else if (input > max)
                result = max;
            if (input != result)
                logger.LogDebug($"Clamping TTL value from {input} to {result}.");
            return result;
        }

        private void CheckInitialized()
        {
            if (!initialized)
                throw new NotInitializedException("The config API subsystem is not initialized. Call InitializeConfigs first.");
        }

        private bool IsCachedConfigExpired(ConfigurationCacheValue value)
        {
            // Uses >=, so an entry is already expired at exactly the TTL; with a 15 minute TTL, a
            // value updated 15 minutes ago counts as expired.
            return DateTimeOffset.Now - value.LastUpdated >= CacheTtl;
        }


        /// <summary>
        /// Authenticates, fetches the requested configs, then applies the reply to the TTL and the
        /// cache. An exception from authentication or the fetch becomes one InternalError config
        /// per requested name, and the cache and TTL stay untouched.
        /// </summary>
        private async Task<IEnumerable<Config>> FetchAndCacheConfigsFromBackend(string accessToken, ServiceDiscoveryOperationContext operationContext,
            IEnumerable<Config> requestedConfigs, IEnumerable<ConfigRequestParameter> parameters, CancellationToken cancellationToken)
        {
            ConfigurationBackendService.ConfigFetchResult result;
            try
            {
                string token = await configurationAuthenticationService.GetTokenOrAuthenticate(accessToken, operationContext, cancellationToken).ConfigureAwait(false);
                result = await configurationBackendService.FetchConfigsFromBackend(requestedConfigs, parameters, token, operationContext, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception while requesting configs from backend.");
                return requestedConfigs.Select(x => new Config { Name = x.Name, Metadata = x.Metadata, ErrorCode = ConfigErrorCode.InternalError, ErrorMessage = ex.GetType().Name + ": " + ex.Message });
            }

            CacheTtl = result.Ttl;

            IReadOnlyList<ConfigurationBackendService.ConfigFetchResultItem> resultConfigItems = result.ConfigItems;
            var successfullyFetchedConfigItems = resultConfigItems.Where(x => x.Type == ConfigurationBackendService.ConfigFetchResultType.ConfigFetched).ToArray();
            var errorConfigResults = resultConfigItems.Where(x => x.Type == ConfigurationBackendService.ConfigFetchResultType.Error).ToArray();
            var versionDidNotChangedConfigResults = resultConfigItems.Where(x => x.Type == ConfigurationBackendService.ConfigFetchResultType.VersionDidNotChange).ToArray();

            if (errorConfigResults.Length != 0)
                logger.LogDebug("Configs with errors: " + string.Join(", ", errorConfigResults.Select(x => x.Config.Name + "(" + x.Config.Metadata.Version + ", " + x.Config.ErrorMessage + ")")));

            if (successfullyFetchedConfigItems.Length != 0)
                logger.LogDebug("Caching fetched configs: " + string.Join(", ", successfullyFetchedConfigItems.Select(x => x.Config.Name + "(" + x.Config.Metadata.Version + ")")));
            foreach (ConfigurationBackendService.ConfigFetchResultItem resultItem in successfullyFetchedConfigItems)
                cache.SetValue(GetCacheKey(resultItem.Config.Name, operationContext, parameters), new ConfigurationCacheValue(resultItem.Config));

            // Only NotFound errors evict; other error types leave the existing cached value in
            // place to be served again.
            var failedConfigs = errorConfigResults.Where(x => x.Config.ErrorCode == ConfigErrorCode.NotFound).ToArray();
            if (failedConfigs.Length != 0)
                logger.LogDebug("Removing NotFound configs from cache: " + string.Join(", ", failedConfigs.Select(x => x.Config.Name + "(" + x.Config.Metadata.Version + ")")));
            foreach (ConfigurationBackendService.ConfigFetchResultItem resultItem in failedConfigs)
                cache.RemoveValue(GetCacheKey(resultItem.Config.Name, operationContext, parameters));

            if (versionDidNotChangedConfigResults.Length != 0)
                logger.LogDebug("Updating timestamps in configs where version did not change: " + string.Join(", ", versionDidNotChangedConfigResults.Select(x => x.Config.Name + "(" + x.Config.Metadata.Version + ")")));
            foreach (ConfigurationBackendService.ConfigFetchResultItem resultItem in versionDidNotChangedConfigResults)
                cache.SetValue(GetCacheKey(resultItem.Config.Name, operationContext, parameters), new ConfigurationCacheValue(resultItem.Config));

            // Returns every item, errors included, so FilterConfigErrors can substitute cached
            // values for error items.
            return resultConfigItems.Select(x => x.Config);
        }

        /// <summary>
        /// Looks up each name under the current context and parameters and sorts it by cache miss,
        /// expired hit or fresh hit, keeping request order within each list.
        /// </summary>
        private void ClassifyRequestedConfigs(IEnumerable<string> requestedConfigNames, IEnumerable<ConfigRequestParameter> parameters, ServiceDiscoveryOperationContext operationContext, 
            out List<Config> validCachedConfigs, out List<Config> expiredCachedConfigs, out List<string> nonCachedConfigNames)
        {
            validCachedConfigs = new List<Config>();
            expiredCachedConfigs = new List<Config>();
            nonCachedConfigNames = new List<string>();
            foreach (string configName in requestedConfigNames)
            {
                var cachedValue = cache.TryGetValue(GetCacheKey(configName, operationContext, parameters));
                if (cachedValue == null)
                    nonCachedConfigNames.Add(configName);
                else if (IsCachedConfigExpired(cachedValue))
                    expiredCachedConfigs.Add(cachedValue.Config);
                else
                    validCachedConfigs.Add(cachedValue.Config);
            }
        }
    }
}
