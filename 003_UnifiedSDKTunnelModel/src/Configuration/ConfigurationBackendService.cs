/*
 * Gives the configuration code one entry point for backend calls: it authenticates, asks the
 * distribution API which requested sections changed, and fetches a section's value separately when
 * the change check did not carry one. Each call goes to the address the lazily resolved backend
 * service reports as current. The constructor subscribes to the API's operation events, and the
 * handlers send request and auth events to two tracking services, chosen by operation name.
 * Authenticate also brackets its own call with Begin/End on the auth tracker, sharing one attempt
 * ID. Dispose must run to detach the handlers from the API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model.Configuration;
using UnifiedSDK.ServiceDiscovery;
using UnifiedSDK.Tunnel.Model.Configuration.Tracking;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Configuration
{
  /// <summary>
  ///   Exposes one client interface for all the backend services. Client instances are cached and restored only
  ///   when needed for a request.
  /// </summary>
  // ReSharper disable once ClassNeverInstantiated.Local
  internal sealed class ConfigurationBackendService : IDisposable
  {
    private readonly ILogger<ConfigurationBackendService> logger;
    /// <summary>
    /// Resolves the backend service from the container only when first needed, so the constructor
    /// does not depend on it being resolvable.
    /// </summary>
    private readonly Func<IBackendService> backendServiceGetter;
    private readonly UnifiedConfigurationDistributionApi unifiedConfigurationDistributionApi;
    private readonly ConfigRequestTrackingService configRequestTrackingService;
    private readonly ConfigAuthTrackingService configAuthTrackingService;
    /// <summary>
    /// Null until BackendService is first read; after that the first resolved instance is reused.
    /// </summary>
    private IBackendService backendService;

    public ConfigurationBackendService(
      ILogger<ConfigurationBackendService> logger,
      IServiceProvider serviceProvider,
      UnifiedConfigurationDistributionApi unifiedConfigurationDistributionApi,
      ConfigRequestTrackingService configRequestTrackingService,
      ConfigAuthTrackingService configAuthTrackingService)
    {
      this.logger = logger;
      backendServiceGetter = serviceProvider.GetRequiredService<IBackendService>;
      this.unifiedConfigurationDistributionApi = unifiedConfigurationDistributionApi;
      this.configRequestTrackingService = configRequestTrackingService;
      this.configAuthTrackingService = configAuthTrackingService;
      unifiedConfigurationDistributionApi.OperationStarted += OnOperationStarted;
      unifiedConfigurationDistributionApi.OperationInvoked += OnOperationInvoked;
      unifiedConfigurationDistributionApi.OperationEnded += OnOperationEnded;
    }

    /// <summary>
    /// When true, a changed section's value is always fetched through GetConfig, even if the change
    /// check already returned it.
    /// </summary>
    internal bool SimulateNoConfigsInCheck { get; set; }

    private IBackendService BackendService => backendService ?? (backendService = backendServiceGetter());

    /// <summary>
    /// One output entry per section that the change check returned, holding either the unchanged
    /// requested config, a new value, or an error code and message.
    /// </summary>
    public sealed class ConfigFetchResultItem
    {
      public ConfigFetchResultItem(ConfigFetchResultType type, Config config)
      {
        Type = type;
        Config = config;
      }

      public ConfigFetchResultType Type { get; private set; }

      public Config Config { get; private set; }
    }

    public enum ConfigFetchResultType
    {
      VersionDidNotChange,
      ConfigFetched,
      Error
    }

    /// <summary>
    /// Ttl comes from the check response's TtlSeconds; for example, 300 becomes five minutes.
    /// </summary>
    public sealed class ConfigFetchResult
    {
      public ConfigFetchResult(IReadOnlyList<ConfigFetchResultItem> configItems, TimeSpan ttl)
      {
        ConfigItems = configItems;
        Ttl = ttl;
      }

      public IReadOnlyList<ConfigFetchResultItem> ConfigItems { get; private set; }

      public TimeSpan Ttl { get; private set; }
    }

    public void Dispose()
    {
      unifiedConfigurationDistributionApi.OperationStarted -= OnOperationStarted;
      unifiedConfigurationDistributionApi.OperationInvoked -= OnOperationInvoked;
      unifiedConfigurationDistributionApi.OperationEnded -= OnOperationEnded;
    }

    public async Task<AuthenticationToken> Authenticate(
      string partnerAccessToken, string reason, ServiceDiscoveryOperationContext operationContext, CancellationToken cancellationToken)
    {
      // The same attempt ID goes to the API call and to both tracking calls, so the begin and end
      // events can be matched.
      var attemptID = Guid.NewGuid();
      Exception clientException = null;

      try
      {
        // starting the client operation
        configAuthTrackingService.BeginOperation(attemptID, operationContext);

        // actual operation
        var result = await unifiedConfigurationDistributionApi.Authenticate(
          BackendService.GetCurrentBackendAddress(),
          partnerAccessToken,
          attemptID,
          cancellationToken).ConfigureAwait(false);

        // finishing the client operation
        return result;
      }
      catch (Exception exception)
      {
        // Kept so the finally block can report the failure; the bare throw rethrows it with its
        // original stack.
        clientException = exception;
        throw;
      }
      finally
      {
        // Runs on success and failure, so every BeginOperation gets a matching EndOperation, with
        // a null exception on success.
        configAuthTrackingService.EndOperation(TrackingEventType.Auth, attemptID, reason, clientException);
      }
    }

    /// <summary>
    ///   Checking all requested sections for change. Getting the changed ones from the backend.
    /// </summary>
    /// <returns>Returns configs. Configs may have error code and message if something went wrong.</returns>
    public async Task<ConfigFetchResult> FetchConfigsFromBackend(
      IEnumerable<Config> requestedConfigs,
      IEnumerable<ConfigRequestParameter> parameters,
      string configurationAccessToken,
      ServiceDiscoveryOperationContext operationContext,
      CancellationToken cancellationToken)
    {
      // Sends each requested name with the version the caller already has, so the backend can
      // report which sections changed.
      var checkResult = await CheckForConfigChanges(
          configurationAccessToken,
          requestedConfigs.Select(x => new SectionKey(x.Name, x.Metadata.Version, null)).ToList().AsReadOnly(),
          parameters.ToDictionary(x => x.Key, x => (object)x.Value), operationContext, cancellationToken)
        .ConfigureAwait(false);

      // ToDictionary throws if two requested configs share a name, so names must be unique and are
      // matched case-sensitively.
      var requestedConfigsByNames = requestedConfigs.ToDictionary(x => x.Name, StringComparer.Ordinal);

      var resultItems = new List<ConfigFetchResultItem>();

      foreach (var item in checkResult.Items)
      {
        if (!requestedConfigsByNames.TryGetValue(item.Key, out var requestConfig))
        {
          // A section in the response that was never requested aborts the whole fetch instead of
          // being skipped.
          throw new InvalidOperationException("Cannot find the config name in the request: " + item.Key);
        }

        var resultConfig = new Config
        {
          Name = item.Key,
          Metadata = new ConfigMetadata
          {
            Version = item.Version,
            IDs = item.IDs?.ToList()
          }
        };

        ConfigFetchResultType resultStatus;
        if (item.Error == ConfigurationSectionError.None)
        {
          if (string.Equals(item.Version, requestConfig.Metadata.Version, StringComparison.Ordinal))
          {
            // same as the requested version, no further action needed
            resultStatus = ConfigFetchResultType.VersionDidNotChange;
            // Returns the caller's own config object unchanged. For example, a request for "a" at
            // version "1" with the check also saying "1" yields VersionDidNotChange.
            resultConfig = requestConfig;
          }
          else if (item.Config == null || SimulateNoConfigsInCheck)
          {
            // a new version do not contain a new config -> retrieving the config to cache errors as well
            try
            {
              // If "a" was at "1" and the check reports "2" without a value, the value is fetched
              // here; a failure becomes an Error item, so the other sections are still returned.
              resultConfig.Value = await GetConfig(item, operationContext, cancellationToken).ConfigureAwait(false);
              resultStatus = ConfigFetchResultType.ConfigFetched;
            }
            catch (Exception exception)
            {
              resultConfig.ErrorCode = ConfigErrorCode.InternalError;
              resultConfig.ErrorMessage = "GetConfig error: " + exception.GetType().Name + ", " + exception.Message;
              resultStatus = ConfigFetchResultType.Error;
            }
          }
          else
          {
            // a new version contains a new config value => returning it
            resultStatus = ConfigFetchResultType.ConfigFetched;
            resultConfig.Value = item.Config;
          }
        }
        else
        {
          resultStatus = ConfigFetchResultType.Error;
          // Error items keep the version and IDs reported by the check; the message is the enum
          // name of the backend error.
          resultConfig.ErrorCode = MapErrorCode(item.Error);
          resultConfig.ErrorMessage = item.Error.ToString();
        }

        resultItems.Add(new ConfigFetchResultItem(resultStatus, resultConfig));
      }

      return new ConfigFetchResult(resultItems, TimeSpan.FromSeconds(checkResult.TtlSeconds));
    }

    internal Task<string> GetConfig(
      UnifiedConfigurationDistributionApi.ConfigurationVersionItem item,
      ServiceDiscoveryOperationContext operationContext,
      CancellationToken cancellationToken)
    {
      // Logged before the request, so the log shows which key and version was asked for even if
      // the request then fails.
      logger.LogDebug("Getting config: " + item.Key + ", " + item.Version);

      return unifiedConfigurationDistributionApi.GetConfig(
        BackendService.GetCurrentBackendAddress(),
        item,
        cancellationToken,
        operationContext);
    }

    private Task<UnifiedConfigurationDistributionApi.ConfigurationVersions> CheckForConfigChanges(
      string configurationAccessToken,
      IReadOnlyList<SectionKey> sectionKeys,
      IDictionary<string, object> parameters,
      ServiceDiscoveryOperationContext operationContext,
      CancellationToken cancellationToken)
    {
      logger.LogDebug("Checking for config changes: " +
                       string.Join(", ", sectionKeys.Select(x => x.SectionName + ":" + x.Version)) +
                       "; " + string.Join(", ", parameters.Select(x => $"{x.Key}={x.Value}")));

      return unifiedConfigurationDistributionApi.CheckForConfigChanges(
        BackendService.GetCurrentBackendAddress(),
        configurationAccessToken,
        sectionKeys,
        parameters,
        cancellationToken,
        operationContext);
    }

    /// <summary>
    /// The API raises these events for every operation; only the two config operations are tracked
    /// here as request events, since auth begins inside Authenticate.
    /// </summary>
    private void OnOperationStarted(object sender, OperationStartedEventArgs e)
    {
      if (e.OperationName is "CheckForConfigChanges" or "GetConfig")
      {
        configRequestTrackingService.BeginOperation(TrackingEventType.ApiRequest, e.AttemptID, e.ApiContent, e.Uri, e.OperationContext);
      }
    }

    private void OnOperationInvoked(object sender, OperationInvokedEventArgs e)
    {
      // GetToken is forwarded only to the auth tracker, and the return keeps it away from the
      // request tracker.
      if (e.OperationName == "GetToken")
      {
        configAuthTrackingService.OperationInvoked(e);
        return;
      }

      if (e.OperationName is "CheckForConfigChanges" or "GetConfig")
      {
        configRequestTrackingService.OperationInvoked(e);
      }
    }

    private void OnOperationEnded(object sender, OperationEndedEventArgs e)
    {
      if (e.OperationName is "CheckForConfigChanges" or "GetConfig")
      {
        // Closes the tracked request begun in OnOperationStarted for the same attempt ID, ending
        // it as a response event with any exception.
        configRequestTrackingService.EndOperation(
          TrackingEventType.ApiResponse, e.AttemptID, e.ApiContent, e.Exception);
      }
    }

    /// <summary>
    /// Any error value not listed throws, so a new backend error value needs a mapping here before
    /// it can reach a result.
    /// </summary>
    private ConfigErrorCode MapErrorCode(ConfigurationSectionError error)
    {
      return error switch
      {
        ConfigurationSectionError.None => ConfigErrorCode.None,
        ConfigurationSectionError.NotFound => ConfigErrorCode.NotFound,
        ConfigurationSectionError.Unknown => ConfigErrorCode.Unknown,
        ConfigurationSectionError.InvalidBackendResponse => ConfigErrorCode.InternalError,
        _ => throw new InvalidOperationException()
      };
    }
  }
}
