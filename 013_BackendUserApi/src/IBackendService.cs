/*
 * Every call takes an optional cancellation token; in BackendService a null token means the call
 * can't be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;

namespace Backend.UserApi;

/// <summary>
/// The backend user API as the SDK uses it: account, locations and credentials calls against the
/// current base address, WireGuard session calls against a node, and the address settings.
/// </summary>
public interface IBackendService
{
    /// <summary>
    /// Both flags can be read and written by the caller at any time; BackendService keeps them in
    /// shared static state.
    /// </summary>
    bool UseCustomHttpClientHandler { get; set; }

    bool UseProxy { get; set; }

    Uri GetCurrentBackendAddress();

    /// <summary>
    /// In BackendService these two update addresses shared by every instance.
    /// </summary>
    void UpdateBaseAddress(Uri baseUri);

    void UpdateReserveBackendAddresses(IEnumerable<Uri> reserveUris);

    Task<LoginResponse> LoginAsync(LoginParams parameters, CancellationToken? token = null);

    Task<LogoutResponse> LogoutAsync(LogoutParams parameters, CancellationToken? token = null);

    Task<CurrentResponse> CurrentAsync(CurrentParams parameters, CancellationToken? token = null);

    Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters, CancellationToken? token = null);

    Task<LocationsResponse> LocationsAsync(LocationsParams parameters, CancellationToken? token = null);

    Task<ProvideResponse> ProvideAsync(ProvideParams parameters, CancellationToken? token = null);

    Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters, CancellationToken? token = null);

    /// <summary>
    /// A WireGuard session begins with connect; update and disconnect take session parameters and
    /// watch takes its own, each carrying the session id.
    /// </summary>
    Task<WireguardConnectResponse> WireguardConnectAsync(WireguardConnectParams parameters, CancellationToken? token = null);

    Task<WireguardUpdateResponse> WireguardUpdateAsync(WireguardSessionParams parameters, CancellationToken? token = null);

    Task<WireguardWatchResponse> WireguardWatchAsync(WireguardWatchParams parameters, CancellationToken? token = null);

    /// <summary>
    /// Disconnect and reporting return only a success flag, not a response object.
    /// </summary>
    Task<bool> WireguardDisconnectAsync(WireguardSessionParams parameters, CancellationToken? token = null);

    Task<bool> SendReportingEvent(ReportingParams parameters, CancellationToken? token = null);
}
