/*
 * Serves the VPN service's remote procedures. These initialize the SDK, forward account, location,
 * credential and usage requests to the backend, start and stop the tunnel, and report connection
 * status. Initialize must be called first: every other procedure returns NotInitialized until
 * SdkProvider reports it is initialized, and Initialize also subscribes StateChanged. That handler
 * keeps the state field current, and StartVpn, StopVpn and GetConnectedServerInfo rely on that
 * field. StartVpn and StopVpn also share startVpnCancelTokenSource, so that a stop request can
 * cancel a connection attempt that is still running. Dispose removes the subscription and releases
 * that token source.
 */
using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using System.Reflection;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Service.Model.Tunnel;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Service.Model.RPC.Controllers
{
    /// <summary>
    /// Each [Procedure] returns a typed response carrying a result code. Missing initialization or
    /// a missing access token becomes a result code, while invalid arguments in Initialize surface
    /// as exceptions.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [Controller]
    class VpnController : ControllerBase, IDisposable
    {
        private readonly ILogger logger;
        private readonly RemoteConfigurationService remoteConfigurationService;
        private readonly PipeProvider pipeProvider;
        private bool disposedValue;
        /// <summary>
        /// Longest time StopVpn waits for a cancelled connection attempt to release the tunnel
        /// provider. When it expires, the wait throws TaskCanceledException instead of returning
        /// OK.
        /// </summary>
        private static readonly TimeSpan StopVpnTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Local copy of the tunnel state, written only by StateChanged, so it stays TunnelIdle
        /// until the first notification after Initialize.
        /// </summary>
        private OperationalState state = OperationalState.TunnelIdle;
        /// <summary>
        /// Non-null while a StartVpn task is running. StopVpn treats a non-null value as
        /// "connection in progress". It is disposed and cleared once the start task finishes.
        /// </summary>
        private CancellationTokenSource? startVpnCancelTokenSource;

        public VpnController(PipeProvider pipeProvider, ILogger<VpnController> logger, RemoteConfigurationService remoteConfigurationService) : base(logger)
        {
            this.logger = logger;
            this.remoteConfigurationService = remoteConfigurationService;
            this.pipeProvider = pipeProvider;
        }

        [Procedure]
        public InitializeResponse Initialize(InitializeRequest request)
        {
            // The base URI always comes first, so uris[0] is the base and any reserve URIs follow
            // in order. The label is used in validation error messages.
            ReadOnlyCollection<Uri> uris = Helpers.ParseAndValidateUris(
            [
                request.BaseUri,
                .. request.ReserveUris ?? [],
            ], "BaseUri or ReserveUris");

            // When the client leaves these unset, both traffic and state events are sent, in JSON.
            // They are applied before the checks below, so they take effect even if a later check
            // throws.
            pipeProvider.Events = request.Events ?? (ServiceEvents.TrafficChanged | ServiceEvents.StateChanged);
            pipeProvider.EventPipe.MessageFormat = request.EventMessageFormat ?? MessageFormat.JSON;

            if (string.IsNullOrEmpty(request.AppVersion))
            {
                throw new ArgumentException("The AppVersion parameter cannot be null or empty.");
            }

            Version appVersion = Helpers.ParseAndValidateAppVersion(request.AppVersion);

            if (string.IsNullOrEmpty(request.CarrierId))
            {
                throw new ArgumentException("The CarrierId parameter cannot be null or empty.");
            }

            if (string.IsNullOrEmpty(request.DeviceId))
            {
                throw new ArgumentException("The DeviceId parameter cannot be null or empty.");
            }

            // The reserve list is passed only when the client sent ReserveUris, and it then
            // includes the base URI. Example: BaseUri a with ReserveUris [b, c] passes a and [a,
            // b, c]; with ReserveUris null it passes a and null.
            SdkProvider.Initialize(
                uris[0],
                request.ReserveUris is null ? null : uris,
                appVersion,
                request.CarrierId,
                new UnifiedSDK.Tunnel.Model.Tunnel.DeviceIdParameters(request.DeviceId, request.PrependDeviceIdWithCarrierId, request.PreventDeviceIdEncode),
                request.DeviceName);

            SdkProvider.Notifications.StateChanged += StateChanged;

            return new InitializeResponse(MethodResponse.OK);
        }

        [Procedure]
        [Obsolete("This method is no longer supported and will be removed in one of the future releases.")]
        public GetRemoteConfigResponse GetRemoteConfig(GetRemoteConfigRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetRemoteConfigResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new GetRemoteConfigResponse(MethodResponse.NotAuthorized);
            }

            return SdkProvider.BackendProvider.GetRemoteConfig(request);
        }

        [Procedure]
        public GetApplicationConfigResponse GetApplicationConfig(GetApplicationConfigRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetApplicationConfigResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new GetApplicationConfigResponse(MethodResponse.NotAuthorized);
            }

            // Blocks until the configuration is fetched. It uses no cancellation, so a slow
            // backend call holds this procedure until it finishes.
            string applicationConfig = remoteConfigurationService.GetApplicationConfiguration(request.AccessToken, CancellationToken.None).GetAwaiter().GetResult();
            return new GetApplicationConfigResponse(MethodResponse.OK)
            {
                ConfigData = applicationConfig
            };
        }

        [Procedure]
        public LoginResponse Login(LoginRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new LoginResponse(MethodResponse.NotInitialized);
            }

            return SdkProvider.BackendProvider.Login(request);
        }

        [Procedure]
        public LogoutResponse Logout(LogoutRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new LogoutResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new LogoutResponse(MethodResponse.NotAuthorized);
            }

            return SdkProvider.BackendProvider.Logout(request.AccessToken);
        }

        [Procedure]
        public GetLocationsResponse GetLocations(GetLocationsRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetLocationsResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new GetLocationsResponse(MethodResponse.NotAuthorized);
            }

            return SdkProvider.BackendProvider.GetLocations(request, SdkProvider.AppVersion.ToString());
        }

        [Procedure]
        public GetCredentialsResponse GetCredentials(GetCredentialsRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetCredentialsResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new GetCredentialsResponse(MethodResponse.NotAuthorized);
            }

            // Only the listed protocols are handled. Any other value throws NotSupportedException
            // instead of returning a result code.
            switch (request.Protocol)
            {
                case Protocol.ChameleonAutomatic:
                case Protocol.ChameleonUdp:
                case Protocol.ChameleonTcp:
                case Protocol.Obfsproxy:
                case Protocol.Quic:
                case Protocol.TcpTunnel80:
                case Protocol.TcpTunnel443:
                case Protocol.UdpTunnel:
                    // Remote SDK configuration is applied before credentials are requested. The
                    // Chameleon automatic and UDP variants also wait for the Hydra configurations
                    // to be fetched first.
                    remoteConfigurationService.ApplySdkConfiguration(request.AccessToken, CancellationToken.None);

                    if (request.Protocol is Protocol.ChameleonAutomatic or Protocol.ChameleonUdp)
                    {
                        remoteConfigurationService.GetHydraConfigurations(request.AccessToken, CancellationToken.None).GetAwaiter().GetResult();
                    }

                    return SdkProvider.BackendProvider.GetCredentials(request, SdkProvider.AppVersion.ToString());

                default:
                    throw new NotSupportedException($"Protocol {request.Protocol} is not supported.");
            }
        }

        [Procedure]
        public StartVpnResponse StartVpn(StartVpnRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new StartVpnResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new StartVpnResponse(MethodResponse.NotAuthorized);
            }

            logger.LogDebug($"StartVpn, current state: {state}");

            // The guard uses both the local state copy and the provider's own availability flag,
            // so a start is refused while an earlier attempt is still being wound down.
            if (state is OperationalState.TunnelConnecting or OperationalState.TunnelConnected ||
                !SdkProvider.TunnelProvider.IsConnectionAttemptAvailable)
            {
                MethodResponse response = new(ResponseResult.VPNInProcessOrAlreadyConnected, "VPN in the process of connecting or already connected.");
                return new StartVpnResponse(response);
            }

            UnifiedSDK.Tunnel.Model.Tunnel.IStartTunnelParameters tunnelParameters = TunnelParametersBase.Create(request);

            // With 'Route via VPN' enabled, the start fails with an exception if the NetFilter
            // modules are not loaded.
            if (tunnelParameters.RouteViaVpnEnabled)
            {
                // Check whether NetFilter modules are loaded
                SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled("Start VPN with 'Route via VPN' feature enabled");
            }

            // The token source is stored in the field before the task starts, so a StopVpn
            // arriving immediately can see it and cancel the attempt.
            startVpnCancelTokenSource = new CancellationTokenSource();
            Task startTunnelTask = Task.Run(() => SdkProvider.TunnelProvider.StartTunnel(tunnelParameters, startVpnCancelTokenSource.Token));

            // With WaitConnected true, the call blocks and any StartTunnel exception propagates to
            // the caller. Otherwise OK is returned right away, and errors from the background
            // start are not reported by this call.
            if (request.WaitConnected ?? false)
            {
                try
                {
                    startTunnelTask.GetAwaiter().GetResult();
                }
                finally
                {
                    startVpnCancelTokenSource?.Dispose();
                    startVpnCancelTokenSource = null;
                }
            }
            else
            {
                // The continuation runs whether the start succeeded, failed or was cancelled, so
                // the field is always cleared afterwards.
                startTunnelTask.ContinueWith((task) =>
                {
                    startVpnCancelTokenSource?.Dispose();
                    startVpnCancelTokenSource = null;
                });
            }

            return StartVpnResponse.OK;
        }

        [Procedure]
        public StopVpnResponse StopVpn(StopVpnRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new StopVpnResponse(MethodResponse.NotInitialized);
            }

            logger.LogDebug($"StopTunnel with KeepKillSwitchEnabled: {request.KeepKillSwitchEnabled}, current state: {state}");

            // Check if it is in the process of connecting
            if (startVpnCancelTokenSource != null && state != OperationalState.TunnelConnected)
            {
                // Disable Firewall and KillSwitch if connection is in progress and VPN is going to cancelled.
                // This will be executed even when KillSwitch enabled.
                if (!request.KeepKillSwitchEnabled)
                {
                    SdkProvider.Firewall.DisableDefenceModules();
                }

                startVpnCancelTokenSource?.Cancel();
                logger.LogDebug($"Cancelling connection process, IsConnectionAttemptAvailable: {SdkProvider.TunnelProvider.IsConnectionAttemptAvailable}");

                // Waiting until all cancellation requests are completed
                if (!SdkProvider.TunnelProvider.IsConnectionAttemptAvailable)
                {
                    // Waits until the provider raises ConnectionAttemptAvailable, or until
                    // StopVpnTimeout expires and the timeout cancels tcs.
                    TaskCompletionSource tcs = new();
                    using CancellationTokenSource cts = new(StopVpnTimeout);
                    CancellationToken ct = cts.Token;
                    ct.Register(tcs.SetCanceled);

                    SdkProvider.TunnelProvider.ConnectionAttemptAvailable += (sender, e) =>
                    {
                        // SetResult throws if tcs has already completed, for example after the
                        // timeout or when the event fires twice. That exception is swallowed so it
                        // cannot escape the event.
                        try
                        {
                            tcs.SetResult();
                        }
                        catch
                        {
                            // do nothing
                        }
                    };

                    // Checking again after subscribing covers an attempt that became available
                    // between the first check and the subscription, which would otherwise leave
                    // this call waiting for the full timeout.
                    if (!SdkProvider.TunnelProvider.IsConnectionAttemptAvailable)
                    {
                        tcs.Task.GetAwaiter().GetResult();
                    }
                }

                return new StopVpnResponse(MethodResponse.OK);
            }

            // A tunnel that is already idle or disconnected is only reset, and the defence modules
            // are turned off unless they should be kept. The reply uses the
            // VPNInProcessOrAlreadyConnected code with an "already disconnected" message. All
            // other states fall through to StopTunnel.
            switch (state)
            {
                case OperationalState.TunnelDisconnected:
                case OperationalState.TunnelIdle:

                    if (!request.KeepKillSwitchEnabled)
                    {
                        SdkProvider.Firewall.DisableDefenceModules();
                    }

                    SdkProvider.TunnelProvider.ResetState();

                    MethodResponse response = new(ResponseResult.VPNInProcessOrAlreadyConnected, "VPN is already disconnected.");
                    return new StopVpnResponse(response);
            }

            SdkProvider.TunnelProvider.StopTunnel(request.KeepKillSwitchEnabled);
            return new StopVpnResponse(MethodResponse.OK);
        }

        [Procedure]
        public UseProxyResponse UseProxy(UseProxyRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new UseProxyResponse(MethodResponse.NotInitialized);
            }

            // Sets the backend provider's proxy flag exactly as requested; it is not validated.
            SdkProvider.BackendProvider.UseProxy = request.UseProxy;

            return new UseProxyResponse(MethodResponse.OK);
        }

        [Procedure]
        public GetConnectionStateResponse GetConnectionState()
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetConnectionStateResponse(MethodResponse.NotInitialized);
            }

            try
            {
                // Reads the provider's live tunnel state rather than the local state field. Any
                // exception is logged and returned as an Error response.
                UnifiedSDK.Tunnel.Model.Common.StateChangedEventArgs currentState = SdkProvider.TunnelProvider.GetTunnelState();

                return new GetConnectionStateResponse
                {
                    OperationalState = currentState.State,
                    Message = currentState.Message,
                    Result = ResponseResult.Ok
                };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return new GetConnectionStateResponse
                {
                    Message = ex.Message,
                    Result = ResponseResult.Error
                };
            }
        }

        [Procedure]
        public GetConnectedServerInfoResponse GetConnectedServerInfo()
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetConnectedServerInfoResponse(MethodResponse.NotInitialized);
            }

            // Uses the local state field, so this fails until a TunnelConnected notification has
            // arrived.
            if (state == OperationalState.TunnelConnected)
            {
                ProvidedServer connectedServer = SdkProvider.TunnelProvider.GetConnectedServerInfo();
                if (connectedServer is not null)
                {
                    return new GetConnectedServerInfoResponse(MethodResponse.OK)
                    {
                        IPv4 = connectedServer.IPv4,
                        Country = connectedServer.Country,
                        Name = connectedServer.Name
                    };
                }

                // Connected but no server known: reported as an Error instead of returning empty
                // fields.
                string noServerFoundMessage = "Failed to retrieve the connected server from GetCredentials response.";
                logger.LogError(noServerFoundMessage);
                return new GetConnectedServerInfoResponse
                {
                    Message = noServerFoundMessage,
                    Result = ResponseResult.Error
                };
            }

            string message = "VPN tunnel should be in TunnelConnected state to get connected server info.";
            logger.LogError(message);
            return new GetConnectedServerInfoResponse
            {
                Message = message,
                Result = ResponseResult.Error
            };
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public override IItem CreateResponseItem()
        {
            return new VpnResponse();
        }

        /// <summary>
        /// Guarded by disposedValue so repeated calls do nothing. The handler is removed only when
        /// SdkProvider is initialized, since Initialize is what added it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (SdkProvider.IsInitialized)
                    {
                        SdkProvider.Notifications.StateChanged -= StateChanged;
                    }

                    startVpnCancelTokenSource?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// The only writer of the state field. It runs on whichever thread raises the SDK
        /// notification.
        /// </summary>
        private void StateChanged(object? sender, UnifiedSDK.Tunnel.Model.Common.StateChangedEventArgs e)
        {
            state = e.State;
            logger.LogDebug($"StateChanged: {e.State}");
        }

        [Procedure]
        public GetCurrentUserResponse GetCurrentUser(GetCurrentUserRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetCurrentUserResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new GetCurrentUserResponse(MethodResponse.NotAuthorized);
            }

            try
            {
                // NotInitializedException maps to NotInitialized. BackendRequestException keeps
                // its result code and message and copies metadata from the backend response. Any
                // other exception returns a fixed "Internal Service Error" message rather than the
                // exception text.
                return SdkProvider.BackendProvider.GetCurrentUser(request);
            }
            catch (NotInitializedException)
            {
                logger.LogError("Backend provider is not initialized.");
                return new GetCurrentUserResponse(MethodResponse.NotInitialized);
            }
            catch (BackendRequestException ex)
            {
                logger.LogError(ex, ex.Message);
                GetCurrentUserResponse response = new()
                {
                    Result = ex.Result,
                    Message = ex.Message
                };
                response.PopulateMeta(ex.BaseBackendResponse);
                return response;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return new GetCurrentUserResponse
                {
                    Result = ResponseResult.Error,
                    Message = "Internal Service Error",
                };
            }
        }

        [Procedure]
        public GetRemainingTrafficResponse GetRemainingTraffic(GetRemainingTrafficRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return new GetRemainingTrafficResponse(MethodResponse.NotInitialized);
            }

            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new GetRemainingTrafficResponse(MethodResponse.NotAuthorized);
            }
            try
            {
                // Exceptions map the same way as in GetCurrentUser, except that unexpected
                // exceptions return their own message instead of a fixed one.
                return SdkProvider.BackendProvider.GetRemainingTraffic(request);
            }
            catch (NotInitializedException)
            {
                logger.LogError("Backend provider is not initialized.");
                return new GetRemainingTrafficResponse(MethodResponse.NotInitialized);
            }
            catch (BackendRequestException ex)
            {
                logger.LogError(ex, ex.Message);
                GetRemainingTrafficResponse response = new()
                {
                    Result = ex.Result,
                    Message = ex.Message
                };
                response.PopulateMeta(ex.BaseBackendResponse);
                return response;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return new GetRemainingTrafficResponse
                {
                    Message = ex.Message,
                    Result = ResponseResult.Error
                };
            }
        }
    }
}
