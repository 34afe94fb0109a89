/*
 * Exposes one process-wide SDK object that wires together logging, storage, network, session
 * tracking, the two API generations and the VPN, firewall, Fireshield, secure DNS and system-state
 * RPC services. The object is created lazily by Instance, but its fields stay null until
 * InitializeSDK runs, so InitializeSDK must be awaited before any accessor or wrapper is used.
 * Until then, the accessor properties throw InvalidOperationException. The wrapper methods only
 * forward to the RPC services through those accessors. The GetCredentialsAsync overloads turn
 * loose arguments into a GetCredentialsRequest and pick which DNS setting to send.
 */
using System;
using System.Threading.Tasks;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Api.V2;
using UnifiedSDK.Core.DataStorage;
using UnifiedSDK.Core.Log;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.CustomProfiles;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.Parser;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.SystemProxy;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Core.SessionTracker;
using UnifiedSDK.Core.Util.MemLogging;
using UnifiedSDK.Ipc;
using UnifiedSDK.Services;
using LogLevel = UnifiedSDK.Core.Log.LogLevel;

namespace UnifiedSDK
{
    /// <summary>
    /// Unified SDK - Public Wrapper for Core.Lib
    /// Provides simplified access to Core.Lib functionality
    /// </summary>
    public partial class SDK : IDisposable
    {
        #region Singleton

        /// <summary>
        /// Holds the single shared SDK. It stays null until the first read of Instance.
        /// </summary>
        private static SDK? _instance;
        /// <summary>
        /// Lock object used only to serialise the first creation of _instance.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Gets the singleton instance of the SDK
        /// </summary>
        public static SDK Instance
        {
            get
            {
                // This fast path skips the lock once the instance exists, so later reads cost only
                // a null check.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from each creating an SDK. The thread that enters second finds the first
                        // one's instance.
                        if (_instance == null)
                        {
                            _instance = new SDK();
                        }
                    }
                }
                // The returned object is constructed but not initialized, and callers still have
                // to await InitializeSDK.
                return _instance;
            }
        }

        #endregion

        #region Safe Properties

        /// <summary>
        /// These service references are filled by InitializeSDK and stay null before it runs.
        /// </summary>
        private MemLogger? _memLogger;
        private UnifiedSDKLogger? _unifiedSDKlogger;
        private INetworkService? _NetworkService;
        private StorageService? _storageService;
        private ISessionTracker? _sessionTracker;

        /// <summary>
        /// Gets whether the gRPC server is currently running
        /// </summary>
        public bool IsServerRunning { get; private set; }

        #endregion

        #region RPC Services
        /// <summary>
        /// InitializeSDK fills both API generations. The Api, OldApi and AuthenticateAsync members
        /// check them for null.
        /// </summary>
        private Core.Api.V2.API? _api;
        private Core.API? _oldApi;

        // Core.Lib gRPC services
        private IVpnRpcService? _vpn;
        /// <summary>
        /// The RPC service implementations are created by InitializeSDK and exposed through the
        /// throwing accessor properties below.
        /// </summary>
        private IFirewallRpcService? _firewall;
        private IFireshieldRpcService? _fireshield;
        private ISecureDnsRpcService? _secureDns;
        private ISystemStateNotifyRPCService? _systemStateNotify;

        #endregion

        #region Constructor & Initialization

        /// <summary>
        /// The constructor is private, so only Instance can create the object. All setup happens in
        /// InitializeSDK rather than here.
        /// </summary>
        private SDK()
        {


        }

        /// <summary>
        /// Initializes the SDK with specified settings
        /// </summary>
        /// <param name="inputConfigurationPath">Configuration storage path</param>
        public async Task InitializeSDK(string inputConfigurationPath)
        {
            // Only null is rejected, so an empty path is passed on to
            // DataStorageManager.InitializeStorage unchanged.
            if (inputConfigurationPath == null) throw new ArgumentNullException(nameof(inputConfigurationPath));

            // The ??= operator keeps the first logger instances when InitializeSDK is called
            // again, instead of replacing them.
            _memLogger ??= new MemLogger();

            // Like the MemLogger above, this logger is created only on the first call.
            _unifiedSDKlogger ??= new UnifiedSDKLogger();
            // Initialize logging
            if (_unifiedSDKlogger != null)
            {
                // This copies the global minimum level into the SDK logger before the next lines
                // change the global value, so the logger keeps the earlier threshold. The cast
                // maps the value between the two enum types by its underlying number.
                _unifiedSDKlogger.MinLogLevel = (LogLevel)LogManager.MinLogLevel;
                // The SDK logger becomes the logging target before the storage and services below
                // start up.
                LogManager.SetLogger(_unifiedSDKlogger);
                // The global minimum level is reset to Info on every InitializeSDK call, whatever
                // it was before.
                LogManager.MinLogLevel = MinLogLevel.Info;
            }

            // Storage is initialized with the caller's path before StorageService.Instance is read
            // on the next line.
            DataStorageManager.InitializeStorage(inputConfigurationPath);
            _storageService = StorageService.Instance;

            // The shared network and session tracker instances are cached here, and nothing in
            // this class replaces them later.
            _NetworkService = NetworkService.Instance;


            _sessionTracker = SessionTracker.Instance;

            // Initialize Core.Lib APIs
            _api = Core.Api.V2.API.Instance;
            // Both API generations are kept because Api returns the V2 object, while
            // AuthenticateAsync and OldApi use the older one.
            _oldApi = Core.API.Instance;

            // Initialize Core.Lib services
            _vpn = new VpnRpcServiceImpl();
            // New implementation objects are created on every InitializeSDK call. A repeated call
            // replaces the previous ones, so earlier references from the accessors become stale.
            _firewall = new FirewallRpcServiceImpl();
            _fireshield = new FireshieldRpcServiceImpl();
            _secureDns = new SecureDnsRpcServiceImpl();
            _systemStateNotify = new SystemStateNotifyRPCServiceImpl();
        }
        #endregion

        #region API Management

        /// <summary>
        /// Gets the API management service
        /// </summary>
        public Core.Api.V2.API Api =>
            _api ?? throw new InvalidOperationException("API not initialized. Call InitializeWithGrpcClient() first.");

        /// <summary>
        /// Authenticate
        /// </summary>
        public Task<MethodResponse> AuthenticateAsync(string username, string password)
        {
            // The arguments are checked before the initialization state, so a null argument throws
            // ArgumentNullException even on an uninitialized SDK.
            if (username == null) throw new ArgumentNullException(nameof(username));
            if (password == null) throw new ArgumentNullException(nameof(password));

            // The method is not async, so both the argument exceptions and the
            // InvalidOperationException are thrown straight to the caller rather than stored in
            // the returned Task.
            return _oldApi == null
                ? throw new InvalidOperationException("API not initialized. Call InitializeWithGrpcClient() first.")
                : _oldApi.AuthenticateAsync(username, password);
        }

        /// <summary>
        /// Gets the API management service
        /// </summary>
        public Core.API OldApi =>
            _oldApi ?? throw new InvalidOperationException("API not initialized. Call InitializeWithGrpcClient() first.");
        #endregion

        #region System State Notify RPC services

        /// <summary>
        /// Gets the system state notify service client
        /// </summary>
        public ISystemStateNotifyRPCService SystemStateNotify => _systemStateNotify ?? throw new InvalidOperationException("SDK not initialized. Call InitializeWithGrpcClient() first.");

        #endregion

        #region VPN RPC Services

        /// <summary>
        /// Gets the VPN service client
        /// </summary>
        public IVpnRpcService Vpn => _vpn ?? throw new InvalidOperationException("SDK not initialized. Call InitializeWithGrpcClient() first.");

        /// <summary>
        /// Get Application Config
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<GetApplicationConfigResponse> GetApplicationConfigAsync(GetApplicationConfigRequest request) => await Vpn.GetApplicationConfigAsync(request).ConfigureAwait(false);

        /// <summary>
        /// GetConnectionStateAsync
        /// </summary>
        /// <returns></returns>
        public async Task<GetConnectionStateResponse> GetConnectionStateAsync() => await Vpn.GetConnectionStateAsync().ConfigureAwait(false);

        /// <summary>
        /// Get connected server info
        /// </summary>
        /// <returns></returns>
        public async Task<GetConnectedServerInfoResponse> GetConnectedServerInfoAsync() => await Vpn.GetConnectedServerInfoAsync().ConfigureAwait(false);

        /// <summary>
        /// Get VPN credentials (OpenVPN, WireGuard, etc.)
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(Protocol protocol, string accessToken, VpnNode vpnNode, bool withCertificate)
        {
            // This overload sets no CustomDns, UserDns or CustomProfile and passes the request to
            // the request-taking overload.
            return await GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get VPN credentials (OpenVPN, WireGuard, etc.)
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(Protocol protocol, string accessToken, VpnNode vpnNode, bool withCertificate, string? userDns, DnsServer dnsServer)
        {
            // When userDns is non-empty it goes in UserDns and CustomDns stays null; otherwise
            // CustomDns is dnsServer only if it is non-null and has a Name. So at most one of the
            // two is set.
            return await GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get VPN credentials (OpenVPN, WireGuard, etc.)
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(Protocol protocol, string accessToken, VpnNode vpnNode, bool withCertificate, string? userDns, DnsServer dnsServer, CustomProfile? profile)
        {
            // DNS is chosen the same way as in the previous overload. For example, userDns "" with
            // a dnsServer whose Name is null leaves both CustomDns and UserDns null. The profile
            // is passed through as given, including null.
            return await GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                CustomProfile = profile,
            }).ConfigureAwait(false);
        }

        #endregion

        #region Firewall RPC & Fireshield Services

        /// <summary>
        /// Gets the Firewall service client
        /// </summary>
        public IFirewallRpcService Firewall => _firewall ?? throw new InvalidOperationException("SDK not initialized. Call InitializeWithGrpcClient() first.");

        /// <summary>
        /// Gets the Fireshield service client
        /// </summary>
        public IFireshieldRpcService Fireshield => _fireshield ?? throw new InvalidOperationException("SDK not initialized. Call InitializeWithGrpcClient() first.");

        /// <summary>
        /// EnableKillSwitch
        /// </summary>
        public async Task<MethodResponse> EnableKillSwitchAsync() => await Firewall.EnableKillSwitchAsync().ConfigureAwait(false);

        /// <summary>
        /// DisableKillSwitch
        /// </summary>
        public async Task<MethodResponse> DisableKillSwitchAsync() => await Firewall.DisableKillSwitchAsync().ConfigureAwait(false);

        /// <summary>
        /// EnablePreventIpLeakAsync
        /// </summary>
        public async Task<MethodResponse> EnablePreventIpLeakAsync() => await Firewall.EnablePreventIpLeakAsync().ConfigureAwait(false);

        /// <summary>
        /// DisablePreventIpLeakAsync
        /// </summary>
        public async Task<MethodResponse> DisablePreventIpLeakAsync() => await Firewall.DisablePreventIpLeakAsync().ConfigureAwait(false);

        /// <summary>
        /// EnableDnsMonitorAsync
        /// </summary>
        public async Task<MethodResponse> EnableDnsMonitorAsync() => await Firewall.EnableDnsMonitorAsync().ConfigureAwait(false);

        /// <summary>
        /// EnableFireshieldAsync
        /// </summary>
        public async Task<MethodResponse> EnableFireshieldAsync() => await Fireshield.EnableFireshieldAsync().ConfigureAwait(false);

        /// <summary>
        /// DisableFireshieldAsync
        /// </summary>
        public async Task<MethodResponse> DisableFireshieldAsync() => await Fireshield.DisableFireshieldAsync().ConfigureAwait(false);

        #endregion

        #region IDisposable

        /// <summary>
        /// The empty body leaves every field and the static instance untouched. After Dispose,
        /// Instance still returns this same object with its services in place.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion
    }
}
