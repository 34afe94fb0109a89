#region Usings Directives

using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.Providers;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace UnifiedSDK
{
    /// <summary>
    ///     SDK which is used to control the VPN core.
    /// </summary>
    public partial class SDK : IDisposable
    {
        #region Fields

        private readonly Microsoft.Extensions.Logging.ILogger<SDK> _logger;

        private readonly UnifiedSDK.Core.RPC.Providers.ControllerProvider _controllerProvider;
        private readonly EventsProvider _eventsProvider;

        private bool _disposed;

        /// <summary>
        /// Built once from every value of the Protocol enum. Adding a member to that enum adds it
        /// here with no other change, and callers cannot alter the list.
        /// </summary>
        private static readonly ReadOnlyCollection<Protocol> _supportedProtocols =
            new ReadOnlyCollection<Protocol>(Enum.GetValues(typeof(Protocol)).Cast<Protocol>().ToList());

        #region Events

        /// <summary>
        ///     Vpn client status changed.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.StateChangedEventArgs> StateChanged
        {
            // Subscriptions are held by the events provider, not by this class. The SDK only
            // forwards add and remove, and every event below follows the same pattern.
            add => _eventsProvider.StateChanged += value;
            remove => _eventsProvider.StateChanged -= value;
        }

        /// <summary>
        ///     An error occurred in native library.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.ErrorOccurredEventArgs> ErrorOccurred
        {
            add => _eventsProvider.ErrorOccurred += value;
            remove => _eventsProvider.ErrorOccurred -= value;
        }

        /// <summary>
        ///     New network activity was measured.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.TrafficChangedEventArgs> TrafficChanged
        {
            add => _eventsProvider.TrafficChanged += value;
            remove => _eventsProvider.TrafficChanged -= value;
        }

        /// <summary>
        ///     Native pipe has exited.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.ProcessExitedEventArgs> ProcessExited
        {
            add => _eventsProvider.ProcessExited += value;
            remove => _eventsProvider.ProcessExited -= value;
        }

        /// <summary>
        ///     Hydra process is exiting.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.ProcessExitedEventArgs> HydraProcessExiting
        {
            add => _eventsProvider.HydraProcessExiting += value;
            remove => _eventsProvider.HydraProcessExiting -= value;
        }

        /// <summary>
        ///     Resource executed in sandbox had blocked unsafe resource.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.HydraUnsafeBlockedResourceEventArgs> HydraUnsafeBlockedResource
        {
            add => _eventsProvider.HydraUnsafeBlockedResource += value;
            remove => _eventsProvider.HydraUnsafeBlockedResource -= value;
        }

        /// <summary>
        ///     Resource executed in sandbox is trying to reach blocked domain.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.HydraFireshieldDomainBlockedEventArgs>
            HydraFireshieldDomainBlocked
        {
            add => _eventsProvider.HydraFireshieldDomainBlocked += value;
            remove => _eventsProvider.HydraFireshieldDomainBlocked -= value;
        }

        /// <summary>
        ///     New socket has been created in sandbox.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.SocketEventArgs> HydraSocketCreated
        {
            add => _eventsProvider.HydraSocketCreated += value;
            remove => _eventsProvider.HydraSocketCreated -= value;
        }

        /// <summary>
        ///     Socket was closed in sandbox.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.SocketEventArgs> HydraSocketClosed
        {
            add => _eventsProvider.HydraSocketClosed += value;
            remove => _eventsProvider.HydraSocketClosed -= value;
        }

        /// <summary>
        ///     DNS has been resolved in sandbox.
        /// </summary>
        public event EventHandler<Core.Model.EventArgs.DnsQueryEventArgs> DomainQueried
        {
            add => _eventsProvider.DomainQueried += value;
            remove => _eventsProvider.DomainQueried -= value;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SDK" /> class.
        /// </summary>
        /// <param name="pipeOptions">Options passed to pipe client.</param>
        public SDK(PipeOptions pipeOptions)
            : this(pipeOptions, MessageFormat.XML)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SDK" /> class.
        /// </summary>
        /// <param name="pipeOptions">Options passed to pipe client.</param>
        /// <param name="format">Format of requests and responses.</param>
        public SDK(PipeOptions pipeOptions, MessageFormat format)
            : this(pipeOptions, format, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SDK" /> class.
        /// </summary>
        /// <param name="pipeOptions">Options passed to pipe client.</param>
        /// <param name="logger">Logger.</param>
        public SDK(PipeOptions pipeOptions, Microsoft.Extensions.Logging.ILogger<SDK> logger)
            : this(pipeOptions, MessageFormat.XML, logger)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SDK" /> class.
        /// </summary>
        /// <param name="pipeOptions">Options passed to pipe client.</param>
        /// <param name="format">Format of requests and responses.</param>
        /// <param name="logger">Logger.</param>
        public SDK(PipeOptions pipeOptions, MessageFormat format, Microsoft.Extensions.Logging.ILogger<SDK> logger)
        {
            // The null check and Validate run before any provider is built, so bad options fail
            // here and no pipe client is ever created for them.
            if (pipeOptions == null)
                throw new ArgumentNullException(SDKResources.XStatusCode250);

            pipeOptions.Validate();

            _logger = logger;

            // The logger may be null, since the shorter constructors pass null. The same reference
            // goes to both providers.
            _controllerProvider = new ControllerProvider(pipeOptions, logger, format);
            _eventsProvider = new EventsProvider(pipeOptions, logger);

            // The event client starts last, once both providers exist. Handlers attached through
            // the SDK events below are stored on the events provider, so a status event that
            // arrives before a caller subscribes reaches no handler.
            _eventsProvider.StartEventClient();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Protocols supported by the SDK.
        /// </summary>
        public static ReadOnlyCollection<Protocol> SupportedProtocols => _supportedProtocols;

        #endregion

        #region Methods

        #region API

        #region Initialize

        /// <summary>
        ///     Initializes sdk with its dependencies.
        /// </summary>
        /// <param name="request">
        ///     Parameters required for initialization of the core.
        /// </param>
        /// <returns>Returns configuration of the core.</returns>
        public InitializeResponse Initialize(InitializeRequest request)
        {
            // GetAwaiter().GetResult() blocks the calling thread until the pipe reply arrives. A
            // failure surfaces as the original exception, not wrapped in an AggregateException.
            // Every synchronous wrapper in this class works this way.
            return InitializeAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Initializes sdk with its dependencies.
        /// </summary>
        /// <param name="request">
        ///     Parameters required for initialization of the core.
        /// </param>
        /// <returns>Returns configuration of the core.</returns>
        public Task<InitializeResponse> InitializeAsync(InitializeRequest request)
        {
            // Every Initialize call goes through this one provider call. The synchronous form only
            // blocks on it.
            return _controllerProvider.InitializeAsync(request);
        }

        #endregion

        #region GetUserInfo

        /// <summary>
        ///     Gets user informations.
        /// </summary>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns user informations.</returns>
        public GetCurrentUserResponse GetUserInfo(string token)
        {
            // Wraps the bare token in a request, so both overloads send the same message.
            return GetUserInfo(new GetCurrentUserRequest {AccessToken = token});
        }

        /// <summary>
        ///     Gets user informations.
        /// </summary>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns user informations.</returns>
        public Task<GetCurrentUserResponse> GetUserInfoAsync(string token)
        {
            return GetUserInfoAsync(new GetCurrentUserRequest {AccessToken = token});
        }

        /// <summary>
        ///     Gets user informations.
        /// </summary>
        /// <param name="request">Parameters required for getting user's informations.</param>
        /// <returns>Returns user informations.</returns>
        public GetCurrentUserResponse GetUserInfo(GetCurrentUserRequest request)
        {
            return GetUserInfoAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Gets user informations.
        /// </summary>
        /// <param name="request">Parameters required for getting user's informations.</param>
        /// <returns>Returns user informations.</returns>
        public Task<GetCurrentUserResponse> GetUserInfoAsync(GetCurrentUserRequest request)
        {
            return _controllerProvider.GetUserInfoAsync(request);
        }

        #endregion

        #region Login

        /// <summary>
        ///     Login user.
        /// </summary>
        /// <param name="method">Method used to login user.</param>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns result of the operation.</returns>
        public LoginResponse Login(string method, string token)
        {
            // The method and token go through unchanged, and no check is made here.
            return Login(new LoginRequest {Method = method, Token = token});
        }

        /// <summary>
        ///     Login user.
        /// </summary>
        /// <param name="method">Method used to login user.</param>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<LoginResponse> LoginAsync(string method, string token)
        {
            return LoginAsync(new LoginRequest {Method = method, Token = token});
        }

        /// <summary>
        ///     Login user.
        /// </summary>
        /// <param name="request">Parameters required for login.</param>
        /// <returns>Returns result of the operation.</returns>
        public LoginResponse Login(LoginRequest request)
        {
            return LoginAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Login user.
        /// </summary>
        /// <param name="request">Parameters required for login.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<LoginResponse> LoginAsync(LoginRequest request)
        {
            return _controllerProvider.LoginAsync(request);
        }

        #endregion

        #region Logout

        /// <summary>
        ///     Logout user.
        /// </summary>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns result of the operation.</returns>
        public LogoutResponse Logout(string token)
        {
            // Wraps the bare token in a request, so both overloads send the same message.
            return Logout(new LogoutRequest {AccessToken = token});
        }

        /// <summary>
        ///     Logout user.
        /// </summary>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<LogoutResponse> LogoutAsync(string token)
        {
            return LogoutAsync(new LogoutRequest {AccessToken = token});
        }

        /// <summary>
        ///     Logout user.
        /// </summary>
        /// <param name="request">Parameters required for logout.</param>
        /// <returns>Returns result of the operation.</returns>
        public LogoutResponse Logout(LogoutRequest request)
        {
            return LogoutAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Logout user.
        /// </summary>
        /// <param name="request">Parameters required for logout.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<LogoutResponse> LogoutAsync(LogoutRequest request)
        {
            return _controllerProvider.LogoutAsync(request);
        }

        #endregion

        #region GetRemainingTraffic

        /// <summary>
        ///     Gets remaining user's traffic.
        /// </summary>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns remaining user's traffic.</returns>
        public GetRemainingTrafficResponse GetRemainingTraffic(string token)
        {
            // Wraps the bare token in a request, so both overloads send the same message.
            return GetRemainingTraffic(new GetRemainingTrafficRequest {AccessToken = token});
        }

        /// <summary>
        ///     Gets remaining user's traffic.
        /// </summary>
        /// <param name="token">Access token used to request response.</param>
        /// <returns>Returns remaining user's traffic.</returns>
        public Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(string token)
        {
            return GetRemainingTrafficAsync(new GetRemainingTrafficRequest {AccessToken = token});
        }

        /// <summary>
        ///     Gets remaining user's traffic.
        /// </summary>
        /// <param name="request">Parameters required for getting remaining user's traffic.</param>
        /// <returns>Returns remaining user's traffic.</returns>
        public GetRemainingTrafficResponse GetRemainingTraffic(GetRemainingTrafficRequest request)
        {
            return GetRemainingTrafficAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Gets remaining user's traffic.
        /// </summary>
        /// <param name="request">Parameters required for getting remaining user's traffic.</param>
        /// <returns>Returns remaining user's traffic.</returns>
        public Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemainingTrafficRequest request)
        {
            return _controllerProvider.GetRemainingTrafficAsync(request);
        }

        #endregion

        #region GetApplicationConfig

        /// <summary>
        ///     Gets configuration of the application.
        /// </summary>
        /// <param name="request">Parameters required for getting configuration.</param>
        /// <returns>Returns configuration of the application.</returns>
        public GetApplicationConfigResponse GetApplicationConfig(GetApplicationConfigRequest request)
        {
            return GetApplicationConfigAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Gets configuration of the application.
        /// </summary>
        /// <param name="request">Parameters required for getting configuration.</param>
        /// <returns>Returns configuration of the application.</returns>
        public Task<GetApplicationConfigResponse> GetApplicationConfigAsync(GetApplicationConfigRequest request)
        {
            return _controllerProvider.GetApplicationConfigAsync(request);
        }

        #endregion

        #region GetLocations

        /// <summary>
        ///     Gets all available locations.
        /// </summary>
        /// <param name="request">Parameters required for getting locations.</param>
        /// <returns>Returns locations.</returns>
        public GetLocationsResponse GetLocations(GetLocationsRequest request)
        {
            return GetLocationsAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Gets all available locations.
        /// </summary>
        /// <param name="request">Parameters required for getting locations.</param>
        /// <returns>Returns locations.</returns>
        public Task<GetLocationsResponse> GetLocationsAsync(GetLocationsRequest request)
        {
            return _controllerProvider.GetLocationsAsync(request);
        }

        /// <summary>
        ///     Gets all available locations.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="protocol">Protocol.</param>
        /// <returns>Returns locations.</returns>
        public GetLocationsResponse GetLocations(string accessToken, Protocol protocol)
        {
            // The two values are copied into a request and sent through the request overload. No
            // other fields are set.
            return GetLocations(new GetLocationsRequest
            {
                AccessToken = accessToken,
                Protocol = protocol
            });
        }

        /// <summary>
        ///     Gets all available locations.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="protocol">Protocol.</param>
        /// <returns>Returns locations.</returns>
        public Task<GetLocationsResponse> GetLocationsAsync(string accessToken, Protocol protocol)
        {
            return GetLocationsAsync(new GetLocationsRequest
            {
                AccessToken = accessToken,
                Protocol = protocol
            });
        }

        #endregion

        #region GetCredentials

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">
        ///     Should get certificate.
        /// </param>
        /// <param name="protocol">Protocol.</param>
        /// <returns>Returns credentials.</returns>
        public GetCredentialsResponse GetCredentials(string accessToken, VpnNode vpnNode, bool withCertificate, Protocol protocol)
        {
            // Without DNS or profile arguments, CustomDns, UserDns and Profile stay unset on the
            // request.
            return GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate
            });
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">
        ///     Should get certificate.
        /// </param>
        /// <param name="protocol">Protocol.</param>
        /// <returns>Returns credentials.</returns>
        public Task<GetCredentialsResponse> GetCredentialsAsync(string accessToken, VpnNode vpnNode,
            bool withCertificate, Protocol protocol)
        {
            return GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate
            });
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">
        ///     Should get certificate.
        /// </param>
        /// <param name="protocol">Protocol.</param>
        /// <param name="dnsServer">Dns.</param>
        /// <param name="userDns">User dns.</param>
        /// <returns>Returns credentials.</returns>
        public GetCredentialsResponse GetCredentials(string accessToken, VpnNode vpnNode, bool withCertificate,
                                                     Protocol protocol, DnsServer dnsServer, string userDns)
        {
            // CustomDns and UserDns are never both set. A non-empty userDns wins and CustomDns is
            // null. Otherwise dnsServer is sent only when its Name is non-null. Examples: userDns
            // "a" gives CustomDns null and UserDns "a". userDns "" with Name "x" gives CustomDns
            // dnsServer and UserDns null. userDns null with Name null, or a null dnsServer, gives
            // both null.
            return GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? dnsServer?.Name != null ? dnsServer : null : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns
            });
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">
        ///     Should get certificate.
        /// </param>
        /// <param name="protocol">Protocol.</param>
        /// <param name="dnsServer">Dns.</param>
        /// <param name="userDns">User dns.</param>
        /// <returns>Returns credentials.</returns>
        public Task<GetCredentialsResponse> GetCredentialsAsync(string accessToken, VpnNode vpnNode,
                                                                bool withCertificate, Protocol protocol,
                                                                DnsServer dnsServer, string userDns)
        {
            // Same DNS selection as the synchronous overload.
            return GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? dnsServer?.Name != null ? dnsServer : null : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns
            });
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">
        ///     Should get certificate.
        /// </param>
        /// <param name="protocol">Protocol.</param>
        /// <param name="dnsServer">Dns.</param>
        /// <param name="userDns">User dns.</param>
        /// <param name="profile">Profile of the connection.</param>
        /// <returns>Returns credentials.</returns>
        public GetCredentialsResponse GetCredentials(string accessToken, VpnNode vpnNode, bool withCertificate,
                                                     Protocol protocol, DnsServer dnsServer, string userDns,
                                                     CustomProfile profile)
        {
            // Same DNS selection as above. Only the profile's Name goes over the pipe, and a null
            // profile sends a null Profile.
            return GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? dnsServer?.Name != null ? dnsServer : null : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name
            });
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">
        ///     Should get certificate.
        /// </param>
        /// <param name="protocol">Protocol.</param>
        /// <param name="dnsServer">Dns.</param>
        /// <param name="userDns">User dns.</param>
        /// <param name="profile">Profile of the connection.</param>
        /// <returns>Returns credentials.</returns>
        public Task<GetCredentialsResponse> GetCredentialsAsync(string accessToken, VpnNode vpnNode,
                                                                bool withCertificate, Protocol protocol,
                                                                DnsServer dnsServer, string userDns,
                                                                CustomProfile profile)
        {
            // Same DNS selection and profile handling as the synchronous overload with a profile.
            return GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? dnsServer?.Name != null ? dnsServer : null : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name
            });
        }

        /// <summary>
        ///     Gets credentials with debugging parameters.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">Should get certificate.</param>
        /// <param name="protocol">Protocol.</param>
        /// <param name="isDebug">Is debug mode.</param>
        /// <param name="country">Debug country.</param>
        /// <param name="region">Debug region.</param>
        /// <param name="state">Debug state.</param>
        /// <returns>Returns credentials.</returns>
        public GetCredentialsResponse GetCredentialsDebug(string accessToken, VpnNode vpnNode, bool withCertificate,
                                                          Protocol protocol, bool isDebug = false, string country = null,
                                                          string region = null, string state = null)
        {
            // The debug fields are passed through unchanged. With the defaults, IsDebug is false
            // and the country, region and state are null.
            return GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                IsDebug = isDebug,
                DebugCountry = country,
                DebugRegion = region,
                DebugState = state
            });
        }

        /// <summary>
        ///     Gets credentials with debugging parameters.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="vpnNode">Location.</param>
        /// <param name="withCertificate">Should get certificate.</param>
        /// <param name="protocol">Protocol.</param>
        /// <param name="isDebug">Is debug mode.</param>
        /// <param name="country">Debug country.</param>
        /// <param name="region">Debug region.</param>
        /// <param name="state">Debug state.</param>
        /// <returns>Returns credentials.</returns>
        public Task<GetCredentialsResponse> GetCredentialsDebugAsync(string accessToken, VpnNode vpnNode,
                                                                     bool withCertificate, Protocol protocol,
                                                                     bool isDebug = false, string country = null,
                                                                     string region = null, string state = null)
        {
            return GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                IsDebug = isDebug,
                DebugCountry = country,
                DebugRegion = region,
                DebugState = state
            });
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="request">
        ///     Parameters required for getting credentials.
        /// </param>
        /// <returns>Returns credentials.</returns>
        public GetCredentialsResponse GetCredentials(GetCredentialsRequest request)
        {
            return GetCredentialsAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Get credentials for connection between client and server.
        /// </summary>
        /// <param name="request">
        ///     Parameters required for getting credentials.
        /// </param>
        /// <returns>Returns credentials.</returns>
        public Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsRequest request)
        {
            return _controllerProvider.GetCredentialsAsync(request);
        }

        #endregion

        #region StartVpn

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="enableKillSwitch">Is enabled kill switch.</param>
        /// <param name="enableTunnelLogging">Is enabled logging of client software.</param>
        /// <param name="credentials">Credentials for login to the server.</param>
        /// <returns>Returns result of the operation.</returns>
        public StartVpnResponse StartVpn(string accessToken, bool enableKillSwitch, bool enableTunnelLogging,
                                         Credentials credentials)
        {
            return StartVpn(new StartVpnRequest
            {
                AccessToken = accessToken,
                Credentials = credentials,
                EnableKillSwitch = enableKillSwitch,
                EnableTunnelLogging = enableTunnelLogging
            });
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="accessToken">Access token used to request response.</param>
        /// <param name="enableKillSwitch">Is enabled kill switch.</param>
        /// <param name="enableTunnelLogging">Is enabled logging of client software.</param>
        /// <param name="credentials">Credentials for login to the server.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<StartVpnResponse> StartVpnAsync(string accessToken, bool enableKillSwitch,
                                                    bool enableTunnelLogging, Credentials credentials)
        {
            return StartVpnAsync(new StartVpnRequest
            {
                AccessToken = accessToken,
                Credentials = credentials,
                EnableKillSwitch = enableKillSwitch,
                EnableTunnelLogging = enableTunnelLogging
            });
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <returns>Returns result of the operation.</returns>
        public StartVpnResponse StartVpn(StartVpnRequest request)
        {
            // The casts pin the type of each null argument for the full overload. Only the
            // Vpn.StartVpn part of the root response is returned, because no firewall or
            // throttling work was requested.
            return StartVpn(request, (FirewallRequest)null, (ThrottlingRequest)null).Vpn.StartVpn;
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<StartVpnResponse> StartVpnAsync(StartVpnRequest request)
        {
            // Runs the blocking path on a thread-pool thread, so the awaiting caller's thread is
            // not held. The pool thread still blocks until the service replies.
            return Task.Run(() => this.StartVpn(request));
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <param name="firewallRequest">Parameters required for starting firewall.</param>
        /// <returns>Returns result of the operation.</returns>
        public RootResponse StartVpn(StartVpnRequest request, FirewallRequest firewallRequest)
        {
            // Passing null for throttling means only the VPN and firewall parts are requested. The
            // full RootResponse is returned so the firewall result stays visible.
            return this.StartVpn(request, firewallRequest, null);
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <param name="firewallRequest">Parameters required for starting firewall.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest)
        {
            // Same thread-pool wrapping as the single-request async overload.
            return Task.Run(() => this.StartVpn(request, firewallRequest));
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <param name="throttlingRequest">Parameters required for starting throttling.</param>
        /// <returns>Returns result of the operation.</returns>
        public RootResponse StartVpn(StartVpnRequest request, ThrottlingRequest throttlingRequest)
        {
            // Passing null for the firewall means only the VPN and throttling parts are requested.
            return this.StartVpn(request, null, throttlingRequest);
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <param name="throttlingRequest">Parameters required for starting throttling.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<RootResponse> StartVpnAsync(StartVpnRequest request, ThrottlingRequest throttlingRequest)
        {
            // Calls the three-argument synchronous overload directly on a pool thread. It has the
            // same effect as the two-argument synchronous overload.
            return Task.Run(() => this.StartVpn(request, null, throttlingRequest));
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <param name="firewallRequest">Parameters required for starting firewall.</param>
        /// <param name="throttlingRequest">Parameters required for starting throttling.</param>
        /// <returns>Returns result of the operation.</returns>
        public RootResponse StartVpn(StartVpnRequest request, FirewallRequest firewallRequest,
                                     ThrottlingRequest throttlingRequest)
        {
            // Every synchronous StartVpn overload ends here, so all of them block on the one
            // provider call below.
            return StartVpnAsync(request, firewallRequest, throttlingRequest).GetAwaiter().GetResult();
        }

        /// <summary>
        ///     Starts VPN tunnel.
        /// </summary>
        /// <param name="request">Parameters required for starting VPN tunnel.</param>
        /// <param name="firewallRequest">Parameters required for starting firewall.</param>
        /// <param name="throttlingRequest">Parameters required for starting throttling.</param>
        /// <returns>Returns result of the operation.</returns>
        public Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest,
                                                ThrottlingRequest throttlingRequest)
        {
            // This is the only place the start request reaches the controller provider. Firewall
            // and throttling requests may each be null.
            return _controllerProvider.StartVpnAsync(request, firewallRequest, throttlingRequest);
        }

        #endregion

        #endregion

        #endregion
    }
}
