/*
 * Forwards every call to the static HttpClientManager and BackendServiceProxy and holds no state
 * of its own, so all instances share the same addresses, settings and loggers. Each API method
 * turns a missing cancellation token into CancellationToken.None and returns the proxy's task
 * unchanged. The address and handler members read or change that shared HttpClientManager state
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Network;
using Backend.UserApi.Parameters;
using Backend.UserApi.Proxies;
using Backend.UserApi.Responses;
using Microsoft.Extensions.Logging;

namespace Backend.UserApi;

/// <summary>
/// Public face of BackendServiceProxy. Creating one sets the process-wide backend addresses,
/// resolver and loggers of HttpClientManager, so the last instance created is the one in force.
/// </summary>
public class BackendService : IBackendService
{
    /// <summary>
    /// The base address comes first, followed by the built-in reserve addresses.
    /// </summary>
    public BackendService(Uri baseUri, IDnsResolver resolver, ILoggerFactory loggerFactory = null)
    {
        // Loggers are registered before the addresses are set, in both constructors.
        RegisterLoggers(loggerFactory);
        HttpClientManager.InitializeWithBaseAddress(baseUri, resolver);
    }

    public BackendService(Uri baseUri, IEnumerable<Uri> reserveUris, IDnsResolver resolver, ILoggerFactory loggerFactory = null)
    {
        RegisterLoggers(loggerFactory);
        // Passes the caller's reserve addresses along with the base address.
        HttpClientManager.InitializeWithReserveAddresses(baseUri, reserveUris, resolver);
    }

    /// <summary>
    /// Static setting: changing it through one instance changes it for every instance and for later
    /// requests.
    /// </summary>
    public bool UseCustomHttpClientHandler
    {
        get => HttpClientManager.UseCustomHttpClientHandler;
        set => HttpClientManager.UseCustomHttpClientHandler = value;
    }

    /// <summary>
    /// Also static and shared across instances, like UseCustomHttpClientHandler.
    /// </summary>
    public bool UseProxy
    {
        get => HttpClientManager.UseProxy;
        set => HttpClientManager.UseProxy = value;
    }

    /// <summary>
    /// Reads the shared HttpClientManager, so it reflects the last constructor or update call from
    /// any instance.
    /// </summary>
    public Uri GetCurrentBackendAddress() => HttpClientManager.CurrentBaseUri;

    public void UpdateBaseAddress(Uri baseUri) => HttpClientManager.UpdateBaseAddress(baseUri);

    /// <summary>
    /// Updates the reserve list held by HttpClientManager, which every instance shares.
    /// </summary>
    public void UpdateReserveBackendAddresses(IEnumerable<Uri> reserveUris) => HttpClientManager.UpdateReserveBackendAddresses(reserveUris);

    /// <summary>
    /// A null token becomes CancellationToken.None, so the call can't be cancelled; the same holds
    /// for every method below.
    /// </summary>
    public Task<LoginResponse> LoginAsync(LoginParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.LoginAsync(parameters, token ?? CancellationToken.None);

    public Task<LogoutResponse> LogoutAsync(LogoutParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.LogoutAsync(parameters, token ?? CancellationToken.None);

    public Task<CurrentResponse> CurrentAsync(CurrentParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.CurrentAsync(parameters, token ?? CancellationToken.None);

    public Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.RemainingTrafficAsync(parameters, token ?? CancellationToken.None);

    public Task<LocationsResponse> LocationsAsync(LocationsParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.LocationsAsync(parameters, token ?? CancellationToken.None);

    public Task<ProvideResponse> ProvideAsync(ProvideParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.ProvideAsync(parameters, token ?? CancellationToken.None);

    public Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.RemoteConfigAsync(parameters, token ?? CancellationToken.None);

    public Task<WireguardConnectResponse> WireguardConnectAsync(WireguardConnectParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.WireguardConnectAsync(parameters, token ?? CancellationToken.None);

    public Task<WireguardUpdateResponse> WireguardUpdateAsync(WireguardSessionParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.WireguardUpdateAsync(parameters, token ?? CancellationToken.None);

    public Task<WireguardWatchResponse> WireguardWatchAsync(WireguardWatchParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.WireguardWatchAsync(parameters, token ?? CancellationToken.None);

    /// <summary>
    /// Unlike the others, disconnect and reporting return only a success flag rather than a
    /// response object.
    /// </summary>
    public Task<bool> WireguardDisconnectAsync(WireguardSessionParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.WireguardDisconnectAsync(parameters, token ?? CancellationToken.None);

    /// <summary>
    /// Despite the missing Async suffix, this returns a task like every other call.
    /// </summary>
    public Task<bool> SendReportingEvent(ReportingParams parameters, CancellationToken? token = null)
        => BackendServiceProxy.SendReportingEvent(parameters, token ?? CancellationToken.None);

    /// <summary>
    /// Both static classes get the same factory, which may be null since the constructors default
    /// it to null.
    /// </summary>
    private static void RegisterLoggers(ILoggerFactory loggerFactory)
    {
        HttpClientManager.RegisterLogger(loggerFactory);
        BackendServiceProxy.RegisterLogger(loggerFactory);
    }
}
