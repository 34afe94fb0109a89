/*
 * Wraps an IBackendService so SDK callers can log in, list locations, obtain VPN credentials,
 * query traffic and user data, and drive WireGuard sessions. Most operations follow the same path:
 * build a parameter object from the request plus SDK-wide values such as carrier id, device id and
 * assembly version, log it, await the backend service, throw BackendRequestException on a non-Ok
 * result, record a success timestamp and convert the response to the core model. Each synchronous
 * method blocks on its async counterpart. Initialize must run before any call that touches
 * BackendService, or the NotInitializedException getter fires. Remote config and Chameleon
 * credential responses are written into backendConfigurationProvider, keyed by the current backend
 * address and carrier id, and the cached Hydra config version is sent back on later credential
 * requests.
 */
using Backend.UserApi;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Network;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Config;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using Check = UnifiedSDK.Tunnel.Model.Common.Check;
using ResponseResult = Backend.UserApi.Model.Enums.ResponseResult;
using AuthenticationMethod = Backend.UserApi.Model.Users.AuthenticationMethod;
using OptimalLocationNode = UnifiedSDK.Core.Model.OptimalLocationNode;
using VpnCustomLocation = UnifiedSDK.Core.Model.VpnCustomLocation;

namespace UnifiedSDK.Tunnel;

public sealed class BackendProvider : IDisposable
{
    /// <summary>
    /// Every request and response is written at debug level, so parameter and response objects
    /// reach the log through their ToString or serialized form.
    /// </summary>
    private readonly ILogger<BackendProvider> logger;
    /// <summary>
    /// Computed once in the constructor and sent as the library version in the locations and
    /// provide requests.
    /// </summary>
    private readonly string assemblyVersion;
    /// <summary>
    /// Holds the remote config and Hydra provide configuration, keyed by backend address string or
    /// Uri plus carrier id.
    /// </summary>
    private readonly BackendConfigurationProvider backendConfigurationProvider;
    /// <summary>
    /// Handed to every BackendService that Initialize creates; it is not used directly here.
    /// </summary>
    private readonly IDnsResolver dnsResolver;

    /// <summary>
    /// Null until one of the Initialize overloads runs; IsInitialized reports exactly this null
    /// check.
    /// </summary>
    private IBackendService? backendService;
    /// <summary>
    /// Set by Dispose; nothing else in this class reads it.
    /// </summary>
    private bool disposedValue;

    /// <summary>
    /// Stays at DateTimeOffset.MinValue until the first operation that
    /// MarkSuccessfulBackendOperation records, so a reader can tell "never succeeded" from an old
    /// success.
    /// </summary>
    internal DateTimeOffset LastSuccessfulBackendOperationTimestamp { get; private set; } = DateTimeOffset.MinValue;

    internal BackendProvider(
        ILogger<BackendProvider> logger,
        BackendConfigurationProvider backendConfigurationProvider,
        IDnsResolver dnsResolver)
    {
        this.logger = logger;
        // The null-forgiving operator assumes the assembly carries a version; if GetName().Version
        // were null, ToString would throw during construction.
        assemblyVersion = GetType().Assembly.GetName().Version!.ToString();
        this.backendConfigurationProvider = backendConfigurationProvider;
        this.dnsResolver = dnsResolver;
    }

    public bool IsInitialized => backendService != null;
    /// <summary>
    /// Both accessors go through BackendService, so reading or setting this before Initialize
    /// throws NotInitializedException instead of returning a default.
    /// </summary>
    public bool UseCustomHttpClientHandler { get => BackendService.UseCustomHttpClientHandler; set => BackendService.UseCustomHttpClientHandler = value; }
    /// <summary>
    /// Read fresh on each access, and used as the cache key when remote and Hydra configuration are
    /// stored, so the key follows whatever address the service currently reports.
    /// </summary>
    public Uri BackendAddress => BackendService.GetCurrentBackendAddress();

    public bool UseProxy { get => BackendService.UseProxy; set => BackendService.UseProxy = value; }

    internal IBackendService BackendService
    {
        // Every member that needs the service goes through this getter, which turns a missing
        // Initialize call into a descriptive exception.
        get => backendService ?? throw new NotInitializedException("Backend provider is not initialized. Call SdkProvider.Initialize method before backend provider usage.");
        set => backendService = value;
    }

    /// <summary>
    /// Only sets the disposed flag, on the first call, and suppresses finalization; repeated calls
    /// are harmless.
    /// </summary>
    public void Dispose()
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
        GC.SuppressFinalize(this);
    }

    [Obsolete("This method is no longer supported and will be removed in one of the future releases.")]
    public GetRemoteConfigResponse GetRemoteConfig(GetRemoteConfigRequest request, CancellationToken? token = null)
    {
        // Read once so the request parameters and the cache update below use the same carrier id.
        string carrierId = SdkProvider.CarrierId;
        var parameters = new RemoteConfigParams(request.AccessToken, carrierId);
        logger.LogDebug($"GetRemoteConfig request: {parameters}");
        // Blocks the calling thread on the async backend call rather than delegating to
        // GetRemoteConfigDataAsync.
        var response = BackendService.RemoteConfigAsync(parameters, token).GetAwaiter().GetResult();
        logger.LogDebug($"GetRemoteConfig response: {response}");
        if (response.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"GetRemoteConfig failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        // The order matters: reserve addresses are updated before the config is cached, and the
        // cache key comes from BackendAddress as it reads after that update.
        MarkSuccessfulBackendOperation();
        UpdateReservedBackendAddresses(response);
        backendConfigurationProvider.UpdateRemoteConfig(BackendAddress.ToString(), carrierId, response.PatchData);

        return response.ToCore();
    }

    [Obsolete("This method is no longer supported and will be removed in one of the future releases.")]
    public RemoteConfigData GetRemoteConfigData(GetRemoteConfigRequest request, CancellationToken? token = null)
    {
        return GetRemoteConfigDataAsync(request, token).GetAwaiter().GetResult();
    }

    [Obsolete("This method is no longer supported and will be removed in one of the future releases.")]
    public async Task<RemoteConfigData> GetRemoteConfigDataAsync(GetRemoteConfigRequest request, CancellationToken? token = null)
    {
        string carrierId = SdkProvider.CarrierId;
        var parameters = new RemoteConfigParams(request.AccessToken, carrierId);
        logger.LogDebug($"GetRemoteConfigDataAsync request: {parameters}");
        var response = await BackendService.RemoteConfigAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"GetRemoteConfigDataAsync response: {response}");
        // The null-forgiving operator treats the awaited response as non-null; the check below
        // then only distinguishes Ok from any other result.
        if (response!.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"GetRemoteConfigDataAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        MarkSuccessfulBackendOperation();
        UpdateReservedBackendAddresses(response);
        // Unlike GetRemoteConfig, this returns whatever UpdateRemoteConfig produces from the patch
        // data instead of converting the raw response.
        return backendConfigurationProvider.UpdateRemoteConfig(BackendAddress.ToString(), carrierId, response.PatchData);
    }

    public UnifiedSDK.Core.RPC.Vpn.LoginResponse Login(LoginRequest request, CancellationToken? token = null)
    {
        return LoginAsync(request, token).GetAwaiter().GetResult();
    }

    public async Task<UnifiedSDK.Core.RPC.Vpn.LoginResponse> LoginAsync(LoginRequest request, CancellationToken? token = null)
    {
        // A null request token is sent as an empty string, and the method string goes through
        // AuthenticationMethod.Parse; device name and time zone are added through the initializer.
        var parameters = new LoginParams(SdkProvider.CarrierId, SdkProvider.DeviceId, AuthenticationMethod.Parse(request.Method), request.Token ?? String.Empty)
        {
            DeviceName = SdkProvider.DeviceName,
            TimeZone = request.TimeZone
        };

        logger.LogDebug($"LoginAsync request: {parameters}");
        var response = await BackendService.LoginAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"LoginAsync response: {response}");
        if (response.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"LoginAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        MarkSuccessfulBackendOperation();
        return response.ToCore();
    }

    public UnifiedSDK.Core.RPC.Vpn.LogoutResponse Logout(string accessToken, CancellationToken? token = null)
    {
        return LogoutAsync(accessToken, token).GetAwaiter().GetResult();
    }

    public async Task<UnifiedSDK.Core.RPC.Vpn.LogoutResponse> LogoutAsync(string accessToken, CancellationToken? token = null)
    {
        Check.NotNull(accessToken, nameof(accessToken));
        var parameters = new LogoutParams(accessToken);
        logger.LogDebug($"LogoutAsync request: {parameters}");
        var response = await BackendService.LogoutAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"LogoutAsync response: {response}");
        if (response.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"LogoutAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        MarkSuccessfulBackendOperation();
        return response.ToCore();
    }

    public GetLocationsResponse GetLocations(
        GetLocationsRequest request,
        string appVersion,
        CancellationToken? token = null)
    {
        return GetLocationsAsync(request, appVersion, token).GetAwaiter().GetResult();
    }

    public async Task<GetLocationsResponse> GetLocationsAsync(
        GetLocationsRequest request,
        string appVersion,
        CancellationToken? token = null)
    {
        // Converts the core protocol enum to the backend's enum before it is placed into the
        // locations parameters.
        var protocol = request.Protocol.FromCore();

        var libVer = assemblyVersion;

        var parameters = new LocationsParams(request.AccessToken, protocol, libVer, appVersion);

        logger.LogDebug($"GetLocationsAsync request: {parameters}");
        var response = await BackendService.LocationsAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"GetLocationsAsync response: {response}");
        if (response.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"GetLocationsAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        MarkSuccessfulBackendOperation();
        return response.ToCore();
    }

    public GetCredentialsResponse GetCredentials(
        string carrierId,
        string accessToken,
        string? locationCode,
        Protocol protocol,
        string appVersion,
        bool withCertificate,
        CancellationToken? token = null)
    {
        return GetCredentialsAsync(carrierId, accessToken, locationCode, protocol, appVersion, withCertificate, token).GetAwaiter().GetResult();
    }

    public async Task<GetCredentialsResponse> GetCredentialsAsync(
        string carrierId,
        string accessToken,
        string? locationCode,
        Protocol protocol,
        string appVersion,
        bool withCertificate,
        CancellationToken? token = null)
    {
        // The OS support check runs before any lookup or network request.
        SdkEnvironment.CheckProtocolSupportedForOs(protocol);
        // The cached Hydra configuration is looked up under the address of the SDK-wide provider
        // and SDK carrier id, not the carrierId argument.
        var config = backendConfigurationProvider.FindHydraProvideConfiguration(SdkProvider.BackendProvider.BackendAddress, SdkProvider.CarrierId);

        // A null or empty locationCode requests the optimal node; any other value, for example
        // "us", becomes a custom location with ProxyOptimal false and no proxy location.
        Backend.UserApi.Model.Nodes.VpnNode vpnNode = String.IsNullOrEmpty(locationCode)
            ? new OptimalLocationNode().FromCore()
            : new VpnCustomLocation
            {
                Location = locationCode,
                ProxyOptimal = false,
                ProxyLocation = null
            }.FromCore();

        var libVer = assemblyVersion;
        // Null when nothing is cached yet, so the first Chameleon request sends no Hydra config
        // version.
        string? configVer = config?.ConfigVersion;
        // The positional arguments are passed as they stand; the final flag is true only when the
        // protocol is ChameleonUdp.
        var parameters = new ProvideParams(
            vpnNode: vpnNode,
            accessToken: accessToken,
            withCertificate: withCertificate,
            protocol: protocol.FromCore(),
            libVer: libVer,
            appVer: appVersion,
            hydraConfigVer: configVer,
            false,
            null,
            null,
            null,
            protocol == UnifiedSDK.Core.Model.Enums.Protocol.ChameleonUdp);

        logger.LogDebug($"GetCredentialsAsync request: {parameters}");

        // MakeProvideRequestAsync throws on any non-Ok result, so everything after this line runs
        // only for a successful provide call.
        var response = await MakeProvideRequestAsync(parameters, token).ConfigureAwait(false);

        logger.LogDebug($"GetCredentialsAsync response: {response}");
        MarkSuccessfulBackendOperation();
        // Only the two Chameleon protocols cache the returned config; that cached entry supplies
        // ConfigVersion to the next credentials request through FindHydraProvideConfiguration.
        if (protocol is UnifiedSDK.Core.Model.Enums.Protocol.ChameleonAutomatic or UnifiedSDK.Core.Model.Enums.Protocol.ChameleonUdp)
        {
            backendConfigurationProvider.UpdateHydraProvideConfiguration(BackendAddress.ToString(), SdkProvider.CarrierId, response.Config);
        }

        return response.ToCore();
    }

    public GetCredentialsResponse GetCredentials(
        GetCredentialsRequest request,
        string appVersion,
        CancellationToken? token = null)
    {
        return GetCredentialsAsync(request, appVersion, token).GetAwaiter().GetResult();
    }

    public async Task<GetCredentialsResponse> GetCredentialsAsync(
        GetCredentialsRequest request,
        string appVersion,
        CancellationToken? token = null)
    {
        SdkEnvironment.CheckProtocolSupportedForOs(request.Protocol);
        var config = backendConfigurationProvider.FindHydraProvideConfiguration(SdkProvider.BackendProvider.BackendAddress, SdkProvider.CarrierId);

        // IsDebug selects DebugProvideParameters, which carries the geo IP country, region and
        // state overrides but none of the Hydra config version, profile, custom DNS, user DNS or
        // Hydra routes that the normal branch sends.
        ProvideParams parameters = request.IsDebug ?
            new DebugProvideParameters(
                vpnNode: request.VpnNode.FromCore(),
                accessToken: request.AccessToken,
                withCertificate: request.WithCertificate,
                type: request.Protocol.FromCore(),
                sdkVersion: assemblyVersion,
                appVersion: appVersion,
                debugGeoIpCountry: request.DebugCountry,
                debugGeoIpRegion: request.DebugRegion,
                debugGeoIpState: request.DebugState) :
            new ProvideParams(
                vpnNode: request.VpnNode.FromCore(),
                accessToken: request.AccessToken,
                withCertificate: request.WithCertificate,
                protocol: request.Protocol.FromCore(),
                libVer: assemblyVersion,
                appVer: appVersion,
                hydraConfigVer: config?.ConfigVersion,
                false,
                profile: request.Profile,
                customDnsName: request.CustomDns?.Name,
                dns: request.UserDns,
                hydraRoutes: request.HydraRoutes);

        logger.LogDebug($"GetCredentialsAsync request: {parameters}");
        var response = await MakeProvideRequestAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"GetCredentialsAsync response: {response}");
        MarkSuccessfulBackendOperation();

        // Same caching rule as the other overload: only ChameleonAutomatic and ChameleonUdp store
        // the response config, whichever parameter type was sent.
        if (request.Protocol is UnifiedSDK.Core.Model.Enums.Protocol.ChameleonAutomatic or UnifiedSDK.Core.Model.Enums.Protocol.ChameleonUdp)
        {
            backendConfigurationProvider.UpdateHydraProvideConfiguration(BackendAddress.ToString(), SdkProvider.CarrierId, response.Config);
        }

        var result = response.ToCore();

        return result;
    }

    public GetRemainingTrafficResponse GetRemainingTraffic(GetRemainingTrafficRequest request, CancellationToken? token = null)
    {
        return GetRemainingTrafficAsync(request, token).GetAwaiter().GetResult();
    }

    public async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemainingTrafficRequest request, CancellationToken? token = null)
    {
        var parameters = new RemainingTrafficParams(request.AccessToken);
        logger.LogDebug($"GetRemainingTrafficAsync request: {parameters}");

        var response = await BackendService.RemainingTrafficAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"GetRemainingTrafficAsync response: {response}");
        // TrafficExceed counts as a valid answer (the user simply has no traffic left). It is
        // returned to the caller instead of thrown.
        switch (response.Result)
        {
            case ResponseResult.Ok:
            case ResponseResult.TrafficExceed:
                MarkSuccessfulBackendOperation();
                return response.ToCore();
            default:
                throw new BackendRequestException($"GetRemainingTrafficAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
    }

    public GetCurrentUserResponse GetCurrentUser(GetCurrentUserRequest request, CancellationToken? token = null)
    {
        return GetCurrentUserAsync(request, token).GetAwaiter().GetResult();
    }

    public async Task<GetCurrentUserResponse> GetCurrentUserAsync(GetCurrentUserRequest request, CancellationToken? token = null)
    {
        var parameters = new CurrentParams(request.AccessToken);
        logger.LogDebug($"GetCurrentUserAsync request: {parameters}");
        var response = await BackendService.CurrentAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"GetCurrentUserAsync response: {response}");
        if (response.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"GetCurrentUserAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        MarkSuccessfulBackendOperation();
        return response.ToCore();
    }

    /// <summary>
    /// These WireGuard calls do not inspect a result code: a null response is returned to the
    /// caller without an exception and without updating the success timestamp.
    /// </summary>
    public async Task<WireguardConnectResponse?> WireguardConnectAsync(WireguardConnectParams parameters, CancellationToken? token = null)
    {
        logger.LogDebug($"WireguardConnectAsync request: {parameters.SerializeObjectIndented()}");
        WireguardConnectResponse? response = await BackendService.WireguardConnectAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"WireguardConnectAsync response: {response.SerializeObjectIndented()}");
        if (response is not null)
        {
            MarkSuccessfulBackendOperation();
            // When a PersonalBridge quirk is configured, the real status code and raw error are
            // overwritten with the quirk's values; the integer HttpStatus is cast directly to
            // HttpStatusCode.
            if (SdkProvider.Quirk.PersonalBridge != null)
            {
                response.Metadata.StatusCode = (HttpStatusCode)SdkProvider.Quirk.PersonalBridge.HttpStatus;
                response.Metadata.RawError = SdkProvider.Quirk.PersonalBridge.Response;
            }
        }
        return response;
    }

    /// <summary>
    /// Follows the same null-means-no-success pattern as WireguardConnectAsync, without the quirk
    /// override.
    /// </summary>
    public async Task<WireguardUpdateResponse?> WireguardUpdateAsync(WireguardSessionParams parameters, CancellationToken? token = null)
    {
        logger.LogDebug($"WireguardUpdateAsync request: {parameters.SerializeObjectIndented()}");
        WireguardUpdateResponse? response = await BackendService.WireguardUpdateAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"WireguardUpdateAsync response: {response.SerializeObjectIndented()}");
        if (response is not null)
        {
            MarkSuccessfulBackendOperation();
        }
        return response;
    }

    /// <summary>
    /// A non-null watch response is the only condition for marking success; its contents are passed
    /// through unchanged.
    /// </summary>
    public async Task<WireguardWatchResponse?> WireguardWatchAsync(WireguardWatchParams parameters, CancellationToken? token = null)
    {
        logger.LogDebug($"WireguardWatchAsync request: {parameters.SerializeObjectIndented()}");
        WireguardWatchResponse? response = await BackendService.WireguardWatchAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"WireguardWatchAsync response: {response.SerializeObjectIndented()}");
        if (response is not null)
        {
            MarkSuccessfulBackendOperation();
        }
        return response;
    }

    /// <summary>
    /// Returns nothing, so a false result from the service is only visible in the debug log and in
    /// the timestamp staying unchanged.
    /// </summary>
    public async Task WireguardDisconnectAsync(WireguardSessionParams parameters, CancellationToken? token = null)
    {
        logger.LogDebug($"WireguardDisconnectAsync request: {parameters.SerializeObjectIndented()}");
        bool response = await BackendService.WireguardDisconnectAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"WireguardDisconnectAsync response: {response.SerializeObjectIndented()}");
        if (response)
        {
            MarkSuccessfulBackendOperation();
        }
    }

    /// <summary>
    /// Delegates directly, so it throws NotInitializedException if called before Initialize.
    /// </summary>
    public void UpdateBaseAddress(Uri baseUri)
    {
        BackendService.UpdateBaseAddress(baseUri);
    }

    public void UpdateReserveBackendAddresses(IEnumerable<Uri> reserveUris)
    {
        BackendService.UpdateReserveBackendAddresses(reserveUris);
    }

    /// <summary>
    /// Calling either Initialize overload again replaces the previous service instance; anything
    /// set on the old one, such as UseProxy, is not carried over here.
    /// </summary>
    internal void Initialize(Uri baseUri, ILoggerFactory? loggerFactory = null)
    {
        BackendService = new BackendService(baseUri, dnsResolver, loggerFactory);
    }

    /// <summary>
    /// Same as the single-address overload but seeds the new service with reserve addresses.
    /// </summary>
    internal void Initialize(Uri baseUri, IEnumerable<Uri> reserveUris, ILoggerFactory? loggerFactory = null)
    {
        BackendService = new BackendService(baseUri, reserveUris, dnsResolver, loggerFactory);
    }

    /// <summary>
    /// Uses this instance's BackendAddress, so it also requires Initialize to have run first.
    /// </summary>
    internal HydraProvideConfiguration? GetCachedHydraProvideConfiguration()
    {
        return backendConfigurationProvider.FindHydraProvideConfiguration(BackendAddress, SdkProvider.CarrierId);
    }

    /// <summary>
    /// Returns the service's boolean result; only true updates the success timestamp, and false is
    /// not turned into an exception.
    /// </summary>
    internal async Task<bool> SendReportingEvent(string eventId, Uri requestUri, StringContent content, CancellationToken? token = null)
    {
        var parameters = new ReportingParams(eventId, requestUri, content);
        logger.LogDebug($"SendReportingEvent request: {parameters}");
        bool response = await BackendService.SendReportingEvent(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"SendReportingEvent response: {response}");
        if (response)
        {
            MarkSuccessfulBackendOperation();
        }
        return response;
    }

    /// <summary>
    /// A null or empty address list leaves the service's reserve addresses untouched.
    /// </summary>
    private void UpdateReservedBackendAddresses(RemoteConfigResponse rconfig)
    {
        if (rconfig.BackendAddresses is null || !rconfig.BackendAddresses.Any())
        {
            return;
        }
        // Each string is parsed with new Uri, which throws UriFormatException for a malformed
        // entry; two address strings become a list of two URIs handed to the service.
        IList<Uri> reserveUris = rconfig.BackendAddresses.Select(x => new Uri(x)).ToList();
        BackendService.UpdateReserveBackendAddresses(reserveUris);
    }

    /// <summary>
    /// Shared by both GetCredentialsAsync overloads so the non-Ok check and the exception text,
    /// taken from Error or else RawResult, are the same for both.
    /// </summary>
    private async Task<ProvideResponse> MakeProvideRequestAsync(ProvideParams parameters, CancellationToken? token = null)
    {
        logger.LogDebug($"MakeProvideRequestAsync request: {parameters}");
        var response = await BackendService.ProvideAsync(parameters, token).ConfigureAwait(false);
        logger.LogDebug($"MakeProvideRequestAsync response: {response}");
        if (response.Result != ResponseResult.Ok)
        {
            throw new BackendRequestException($"MakeProvideRequestAsync failed with reason '{response.Error ?? response.RawResult}'", response);
        }
        return response;
    }

    /// <summary>
    /// Called only after a response is accepted as successful; the timestamp is taken in UTC and
    /// logged at debug level.
    /// </summary>
    private void MarkSuccessfulBackendOperation()
    {
        LastSuccessfulBackendOperationTimestamp = DateTimeOffset.UtcNow;
        logger.LogDebug($"Set LastSuccessfulBackendOperationTimestamp to {LastSuccessfulBackendOperationTimestamp}");
    }
}
