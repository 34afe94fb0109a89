/*
 * Provides one client object that sends VPN, firewall, Fireshield and settings requests to a
 * ControllerProvider, and routes event subscriptions to an EventsProvider built from the same pipe
 * options. Most operations come as a pair: an async method that awaits one provider call, and a
 * synchronous twin that blocks on it. Convenience overloads only fill a request object and then
 * delegate to the request-object form. Construction validates the pipe options, creates both
 * providers and can start the event client at once. Disposal releases only the event side and
 * ignores repeated calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.Model.EventArgs;

using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Fireshield;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.Providers;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.SdkSettings;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;

using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;

namespace UnifiedSDK
{
    /// <summary>
    /// Besides the two providers, an instance holds only an optional logger and a disposal flag.
    /// Request methods reach the controller through provider, and event accessors reach events
    /// directly, so one instance carries both request/response traffic and notifications.
    /// </summary>
    public class SDK : IDisposable
    {
        /// <summary>
        /// A fixed, process-wide list of seven Protocol values. AsReadOnly wraps the list, so
        /// callers cannot add or remove entries through this property, and the getter-only
        /// auto-property returns the same wrapper on every read.
        /// </summary>
        public static ReadOnlyCollection<Protocol> SupportedProtocols { get; } = new List<Protocol>
        {
            Protocol.Hydra,
            Protocol.HydraTcp,
            Protocol.OpenVpn,
            Protocol.OpenVpnUdp,
            Protocol.OpenVpnTcp,
            Protocol.IPsec,
            Protocol.Wireguard
        }.AsReadOnly();

        /// <summary>
        /// Null when a constructor without a logger is used. It is passed to both providers, and
        /// this class reads it only in Dispose, through a null-conditional call.
        /// </summary>
        private readonly ILogger<SDK> logger;
        /// <summary>
        /// Created once in the constructor from the checked pipe options, the logger and the
        /// message format. Every request method reaches the controller through its Vpn, Firewall,
        /// Fireshield or SdkSettings member.
        /// </summary>
        private readonly ControllerProvider provider;
        /// <summary>
        /// Holds the event client and the backing events that the public event accessors use. It is
        /// the only member released in Dispose.
        /// </summary>
        private readonly EventsProvider events;
        /// <summary>
        /// Becomes true at the end of Dispose(bool), so any later Dispose call returns at once
        /// without touching events again.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Parameterless form: default pipe options, XML messages, no logger, and the event client
        /// started during construction.
        /// </summary>
        public SDK()
            : this(PipeOptions.CreateDefault(), MessageFormat.XML, null, true) { }

        /// <summary>
        /// Each shorter constructor fills what it leaves out with PipeOptions.CreateDefault(),
        /// MessageFormat.XML or a null logger, then chains into the four-argument constructor.
        /// Validation and provider creation therefore happen in one place.
        /// </summary>
        public SDK(
            MessageFormat format,
            bool startEventListener = true)
            : this(PipeOptions.CreateDefault(), format, null, startEventListener) { }

        public SDK(
            PipeOptions pipeOptions,
            bool startEventListener = true)
            : this(pipeOptions, MessageFormat.XML, null, startEventListener) { }

        public SDK(
            PipeOptions pipeOptions,
            MessageFormat format,
            bool startEventListener = true)
            : this(pipeOptions, format, null, startEventListener) { }

        /// <summary>
        /// A null pipeOptions passed here still reaches the null check in the full constructor and
        /// throws ArgumentNullException. No overload replaces a null with defaults.
        /// </summary>
        public SDK(
            PipeOptions pipeOptions,
            ILogger<SDK> logger,
            bool startEventListener = true)
            : this(pipeOptions, MessageFormat.XML, logger, startEventListener) { }

        public SDK(
            ILogger<SDK> logger,
            bool startEventListener = true)
            : this(PipeOptions.CreateDefault(), MessageFormat.XML, logger, startEventListener) { }

        public SDK(
            MessageFormat format,
            ILogger<SDK> logger,
            bool startEventListener = true)
            : this(PipeOptions.CreateDefault(), format, logger, startEventListener) { }

        /// <summary>
        /// All other constructors chain into this one. Passing false for startEventListener leaves
        /// the event client stopped until StartEventListener or StartEventListenerAsync is called.
        /// </summary>
        public SDK(
            PipeOptions pipeOptions,
            MessageFormat format,
            ILogger<SDK> logger,
            bool startEventListener = true)
        {
            // Checked before Validate, so a missing options object fails with
            // ArgumentNullException rather than a null dereference inside Validate.
            if (pipeOptions == null)
                throw new ArgumentNullException(nameof(pipeOptions));

            // Runs before either provider is constructed. If it throws, construction stops with no
            // provider created and nothing to dispose.
            pipeOptions.Validate();

            this.logger = logger;
            // The message format goes only to the controller side; the event provider is built
            // from the pipe options and the logger alone.
            provider = new ControllerProvider(pipeOptions, logger, format);
            events = new EventsProvider(pipeOptions, logger);
            // The event client starts here, before the caller can attach any handler through the
            // accessors below. To control that order, pass false, subscribe first, and then call
            // StartEventListener.
            if (startEventListener)
                events.StartEventClient();
        }

        #region Events
        /// <summary>
        /// The SDK keeps no handler list of its own. Add and remove go straight to the matching
        /// event on events, so removing a handler needs the same delegate instance that was added.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged
        {
            add { events.StateChanged += value; }
            remove { events.StateChanged -= value; }
        }

        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred
        {
            add { events.ErrorOccurred += value; }
            remove { events.ErrorOccurred -= value; }
        }

        public event EventHandler<TrafficChangedEventArgs> TrafficChanged
        {
            add { events.TrafficChanged += value; }
            remove { events.TrafficChanged -= value; }
        }

        public event EventHandler<ProcessExitedEventArgs> ProcessExited
        {
            add { events.ProcessExited += value; }
            remove { events.ProcessExited -= value; }
        }

        /// <summary>
        /// Uses the same ProcessExitedEventArgs type as ProcessExited but forwards a separate event
        /// on events, so each of the two needs its own subscription.
        /// </summary>
        public event EventHandler<ProcessExitedEventArgs> HydraProcessExiting
        {
            add { events.HydraProcessExiting += value; }
            remove { events.HydraProcessExiting -= value; }
        }

        /// <summary>
        /// Socket creation and socket close share SocketEventArgs but are two distinct events. A
        /// handler added to one does not receive the other.
        /// </summary>
        public event EventHandler<SocketEventArgs> HydraSocketCreated
        {
            add { events.HydraSocketCreated += value; }
            remove { events.HydraSocketCreated -= value; }
        }

        public event EventHandler<SocketEventArgs> HydraSocketClosed
        {
            add { events.HydraSocketClosed += value; }
            remove { events.HydraSocketClosed -= value; }
        }

        public event EventHandler<DnsQueryEventArgs> DomainQueried
        {
            add { events.DomainQueried += value; }
            remove { events.DomainQueried -= value; }
        }

        public event EventHandler<HydraUnsafeBlockedResourceEventArgs> HydraUnsafeBlockedResource
        {
            add { events.HydraUnsafeBlockedResource += value; }
            remove { events.HydraUnsafeBlockedResource -= value; }
        }

        public event EventHandler<HydraFireshieldDomainBlockedEventArgs> HydraFireshieldDomainBlocked
        {
            add { events.HydraFireshieldDomainBlocked += value; }
            remove { events.HydraFireshieldDomainBlocked -= value; }
        }
        #endregion Events

        #region VPN
        /// <summary>
        /// Blocks the calling thread until the async call finishes. GetAwaiter().GetResult()
        /// rethrows the original exception rather than wrapping it in an AggregateException.
        /// </summary>
        public InitializeResponse Initialize(InitializeRequest request)
            => InitializeAsync(request).GetAwaiter().GetResult();

        /// <summary>
        /// ConfigureAwait(false) lets the continuation run without the caller's synchronization
        /// context. This matters because the synchronous wrappers hold that context while they
        /// block.
        /// </summary>
        public async Task<InitializeResponse> InitializeAsync(InitializeRequest request)
            => await provider.Vpn.InitializeAsync(request).ConfigureAwait(false);

        /// <summary>
        /// Builds a GetCurrentUserRequest with only AccessToken set and goes through the
        /// synchronous request overload, which does the blocking.
        /// </summary>
        public GetCurrentUserResponse GetUserInfo(string token)
            => GetUserInfo(new GetCurrentUserRequest { AccessToken = token });

        /// <summary>
        /// Awaits the request-object overload. This adds one await layer but no extra logic.
        /// </summary>
        public async Task<GetCurrentUserResponse> GetUserInfoAsync(string token)
            => await GetUserInfoAsync(new GetCurrentUserRequest { AccessToken = token }).ConfigureAwait(false);

        public GetCurrentUserResponse GetUserInfo(GetCurrentUserRequest request)
            => GetUserInfoAsync(request).GetAwaiter().GetResult();

        public async Task<GetCurrentUserResponse> GetUserInfoAsync(GetCurrentUserRequest request)
            => await provider.Vpn.GetUserInfoAsync(request).ConfigureAwait(false);

        /// <summary>
        /// Method and Token are copied into a LoginRequest unchanged; there is no null or empty
        /// check at this level.
        /// </summary>
        public LoginResponse Login(string method, string token)
            => Login(new LoginRequest { Method = method, Token = token });

        public async Task<LoginResponse> LoginAsync(string method, string token)
            => await LoginAsync(new LoginRequest { Method = method, Token = token }).ConfigureAwait(false);

        public LoginResponse Login(LoginRequest request)
            => LoginAsync(request).GetAwaiter().GetResult();

        public async Task<LoginResponse> LoginAsync(LoginRequest request)
            => await provider.Vpn.LoginAsync(request).ConfigureAwait(false);

        /// <summary>
        /// Fills only AccessToken. Any other LogoutRequest member keeps whatever its initializer
        /// leaves.
        /// </summary>
        public LogoutResponse Logout(string token)
            => Logout(new LogoutRequest { AccessToken = token });

        public async Task<LogoutResponse> LogoutAsync(string token)
            => await LogoutAsync(new LogoutRequest { AccessToken = token }).ConfigureAwait(false);

        public LogoutResponse Logout(LogoutRequest request)
            => LogoutAsync(request).GetAwaiter().GetResult();

        public async Task<LogoutResponse> LogoutAsync(LogoutRequest request)
            => await provider.Vpn.LogoutAsync(request).ConfigureAwait(false);

        /// <summary>
        /// Same pattern as the other token overloads: one field set, then the request overload is
        /// called.
        /// </summary>
        public GetRemainingTrafficResponse GetRemainingTraffic(string token)
            => GetRemainingTraffic(new GetRemainingTrafficRequest { AccessToken = token });

        public async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(string token)
            => await GetRemainingTrafficAsync(new GetRemainingTrafficRequest { AccessToken = token }).ConfigureAwait(false);

        public GetRemainingTrafficResponse GetRemainingTraffic(GetRemainingTrafficRequest request)
            => GetRemainingTrafficAsync(request).GetAwaiter().GetResult();

        public async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemainingTrafficRequest request)
            => await provider.Vpn.GetRemainingTrafficAsync(request).ConfigureAwait(false);

        /// <summary>
        /// Application config and locations have request-object forms; only locations also get a
        /// token-and-protocol overload below.
        /// </summary>
        public GetApplicationConfigResponse GetApplicationConfig(GetApplicationConfigRequest request)
            => GetApplicationConfigAsync(request).GetAwaiter().GetResult();

        public async Task<GetApplicationConfigResponse> GetApplicationConfigAsync(GetApplicationConfigRequest request)
            => await provider.Vpn.GetApplicationConfigAsync(request).ConfigureAwait(false);

        public GetLocationsResponse GetLocations(GetLocationsRequest request)
            => GetLocationsAsync(request).GetAwaiter().GetResult();

        public async Task<GetLocationsResponse> GetLocationsAsync(GetLocationsRequest request)
            => await provider.Vpn.GetLocationsAsync(request).ConfigureAwait(false);

        /// <summary>
        /// SupportedProtocols is not consulted here, so any Protocol value is passed on to the
        /// controller as given.
        /// </summary>
        public GetLocationsResponse GetLocations(string accessToken, Protocol protocol)
            => GetLocations(new GetLocationsRequest { AccessToken = accessToken, Protocol = protocol });

        public async Task<GetLocationsResponse> GetLocationsAsync(string accessToken, Protocol protocol)
            => await GetLocationsAsync(new GetLocationsRequest { AccessToken = accessToken, Protocol = protocol }).ConfigureAwait(false);

        #region GetCredentials
        /// <summary>
        /// This base credentials overload does not set CustomDns, UserDns, Profile or
        /// FireshieldConfiguration on the request.
        /// </summary>
        public GetCredentialsResponse GetCredentials(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol)
            => GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate
            });

        /// <summary>
        /// Async twin of the base overload; it awaits the request-object async form rather than
        /// blocking.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol)
            => await GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate
            }).ConfigureAwait(false);

        /// <summary>
        /// dnsServer may be null; its Name is only read when
        /// userDns is null or empty.
        /// </summary>
        public GetCredentialsResponse GetCredentials(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol,
            DnsServer dnsServer,
            string userDns)
            => GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns
            });

        /// <summary>
        /// Uses the same DNS choice as the synchronous overload above. A non-empty userDns wins and
        /// CustomDns stays null. With null or empty userDns, dnsServer is sent only if it exists
        /// and its Name is non-null. Example: userDns "" with a DnsServer whose Name is null gives
        /// CustomDns null and UserDns null, so neither DNS field is set.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol,
            DnsServer dnsServer,
            string userDns)
            => await GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns
            }).ConfigureAwait(false);

        /// <summary>
        /// Adds the profile by name only. Profile receives profile?.Name, so a null profile, or one
        /// with a null Name, leaves Profile null. The DNS fields follow the same either-or rule as
        /// the shorter overloads.
        /// </summary>
        public GetCredentialsResponse GetCredentials(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol,
            DnsServer dnsServer,
            string userDns,
            CustomProfile profile)
            => GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name
            });

        /// <summary>
        /// Sets the same fields as its synchronous twin in a different initializer order; the
        /// resulting request is the same.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol,
            DnsServer dnsServer,
            string userDns,
            CustomProfile profile)
            => await GetCredentialsAsync(new GetCredentialsRequest
            {
                AccessToken = accessToken,
                Protocol = protocol,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name
            }).ConfigureAwait(false);

        /// <summary>
        /// FireshieldConfiguration is assigned as given, with no check. Only the DNS and Profile
        /// fields are transformed before sending.
        /// </summary>
        public GetCredentialsResponse GetCredentials(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol,
            DnsServer dnsServer,
            string userDns,
            CustomProfile profile,
            FireshieldConfiguration fireshieldConfiguration)
            => GetCredentials(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name,
                FireshieldConfiguration = fireshieldConfiguration
            });

        /// <summary>
        /// Async counterpart with the same field mapping, including the null-propagating Profile
        /// and the either-or DNS rule.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(
            string accessToken,
            VpnNode vpnNode,
            bool withCertificate,
            Protocol protocol,
            DnsServer dnsServer,
            string userDns,
            CustomProfile profile,
            FireshieldConfiguration fireshieldConfiguration)
            => await GetCredentialsAsync(new GetCredentialsRequest
            {
                AccessToken = accessToken,
                Protocol = protocol,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name,
                FireshieldConfiguration = fireshieldConfiguration
            }).ConfigureAwait(false);

        /// <summary>
        /// Every synchronous GetCredentials overload funnels here, so this is the single place
        /// where credential requests block.
        /// </summary>
        public GetCredentialsResponse GetCredentials(GetCredentialsRequest request)
            => GetCredentialsAsync(request).GetAwaiter().GetResult();

        /// <summary>
        /// Every async GetCredentials overload reaches the controller through this one call.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsRequest request)
            => await provider.Vpn.GetCredentialsAsync(request).ConfigureAwait(false);
        #endregion GetCredentials

        #region StartVPN
        /// <summary>
        /// Builds a StartVpnRequest from the four values and passes through
        /// StartVpn(StartVpnRequest), so neither a firewall nor a throttling request is sent.
        /// </summary>
        public StartVpnResponse StartVpn(string accessToken, bool enableKillSwitch, bool enableTunnelLogging, Credentials credentials)
            => StartVpn(new StartVpnRequest
            {
                AccessToken = accessToken,
                Credentials = credentials,
                EnableKillSwitch = enableKillSwitch,
                EnableTunnelLogging = enableTunnelLogging
            });

        public async Task<StartVpnResponse> StartVpnAsync(string accessToken, bool enableKillSwitch, bool enableTunnelLogging, Credentials credentials)
            => await StartVpnAsync(new StartVpnRequest
            {
                AccessToken = accessToken,
                Credentials = credentials,
                EnableKillSwitch = enableKillSwitch,
                EnableTunnelLogging = enableTunnelLogging
            }).ConfigureAwait(false);

        /// <summary>
        /// Sends the start with null firewall and throttling requests and returns only Vpn.StartVpn
        /// from the RootResponse. The rest of the combined response is discarded here.
        /// </summary>
        public StartVpnResponse StartVpn(StartVpnRequest request)
            => StartVpn(request, null, null).Vpn.StartVpn;

        public async Task<StartVpnResponse> StartVpnAsync(StartVpnRequest request)
            => (await StartVpnAsync(request, null, null).ConfigureAwait(false)).Vpn.StartVpn;

        /// <summary>
        /// Overloads that carry an extra firewall or throttling request return the whole
        /// RootResponse, so the caller can read more than the VPN start result.
        /// </summary>
        public RootResponse StartVpn(StartVpnRequest request, FirewallRequest firewallRequest)
            => StartVpn(request, firewallRequest, null);

        public async Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest)
            => await StartVpnAsync(request, firewallRequest, null).ConfigureAwait(false);

        /// <summary>
        /// Passes null for the firewall request and forwards only throttling.
        /// </summary>
        public RootResponse StartVpn(StartVpnRequest request, ThrottlingRequest throttlingRequest)
            => StartVpn(request, null, throttlingRequest);

        public async Task<RootResponse> StartVpnAsync(StartVpnRequest request, ThrottlingRequest throttlingRequest)
            => await StartVpnAsync(request, null, throttlingRequest).ConfigureAwait(false);

        /// <summary>
        /// Every synchronous StartVpn overload ends here, blocking on the three-argument async
        /// call.
        /// </summary>
        public RootResponse StartVpn(StartVpnRequest request, FirewallRequest firewallRequest, ThrottlingRequest throttlingRequest)
            => StartVpnAsync(request, firewallRequest, throttlingRequest).GetAwaiter().GetResult();

        /// <summary>
        /// Sends the VPN start together with the optional firewall and throttling requests in one
        /// controller call. The overloads above pass null for whichever request they leave out.
        /// </summary>
        public async Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest, ThrottlingRequest throttlingRequest)
            => await provider.Vpn.StartVpnAsync(request, firewallRequest, throttlingRequest).ConfigureAwait(false);
        #endregion StartVPN

        /// <summary>
        /// Session start has its own request type and controller method, separate from the StartVpn
        /// chain.
        /// </summary>
        public StartVpnSessionResponse StartVpnSession(StartVpnSessionRequest request)
            => StartVpnSessionAsync(request).GetAwaiter().GetResult();

        public async Task<StartVpnSessionResponse> StartVpnSessionAsync(StartVpnSessionRequest request)
            => await provider.Vpn.StartVpnSessionAsync(request).ConfigureAwait(false);

        /// <summary>
        /// Stopping goes through StopVpnRequest only; there is no token convenience overload.
        /// </summary>
        public StopVpnResponse StopVpn(StopVpnRequest request)
            => StopVpnAsync(request).GetAwaiter().GetResult();

        public async Task<StopVpnResponse> StopVpnAsync(StopVpnRequest request)
            => await provider.Vpn.StopVpnAsync(request).ConfigureAwait(false);

        /// <summary>
        /// From here on, firewall, bypass, throttling and route-via-VPN settings all use
        /// provider.Firewall rather than provider.Vpn.
        /// </summary>
        public FirewallResponse ConfigureFirewall(FirewallRequest request)
            => ConfigureFirewallAsync(request).GetAwaiter().GetResult();

        public async Task<FirewallResponse> ConfigureFirewallAsync(FirewallRequest request)
            => await provider.Firewall.ConfigureFirewallAsync(request).ConfigureAwait(false);

        public BypassDomainsResponse ConfigureBypassDomains(BypassDomainsRequest request)
            => ConfigureBypassDomainsAsync(request).GetAwaiter().GetResult();

        public async Task<BypassDomainsResponse> ConfigureBypassDomainsAsync(BypassDomainsRequest request)
            => await provider.Firewall.ConfigureBypassDomainsAsync(request).ConfigureAwait(false);

        public BypassProcessesResponse ConfigureBypassProcesses(BypassProcessesRequest request)
            => ConfigureBypassProcessesAsync(request).GetAwaiter().GetResult();

        public async Task<BypassProcessesResponse> ConfigureBypassProcessesAsync(BypassProcessesRequest request)
            => await provider.Firewall.ConfigureBypassProcessesAsync(request).ConfigureAwait(false);

        public ThrottlingResponse ConfigureThrottling(ThrottlingRequest request)
            => ConfigureThrottlingAsync(request).GetAwaiter().GetResult();

        public async Task<ThrottlingResponse> ConfigureThrottlingAsync(ThrottlingRequest request)
            => await provider.Firewall.ConfigureThrottlingAsync(request).ConfigureAwait(false);

        public RouteViaVpnDomainsResponse ConfigureRouteViaVpnDomains(RouteViaVpnDomainsRequest request)
            => ConfigureRouteViaVpnDomainsAsync(request).GetAwaiter().GetResult();

        public async Task<RouteViaVpnDomainsResponse> ConfigureRouteViaVpnDomainsAsync(RouteViaVpnDomainsRequest request)
            => await provider.Firewall.ConfigureRouteViaVpnDomainsAsync(request).ConfigureAwait(false);

        public RouteViaVpnProcessesResponse ConfigureRouteViaVpnProcesses(RouteViaVpnProcessesRequest request)
            => ConfigureRouteViaVpnProcessesAsync(request).GetAwaiter().GetResult();

        public async Task<RouteViaVpnProcessesResponse> ConfigureRouteViaVpnProcessesAsync(RouteViaVpnProcessesRequest request)
            => await provider.Firewall.ConfigureRouteViaVpnProcessesAsync(request).ConfigureAwait(false);

        /// <summary>
        /// UseProxy goes to the Vpn controller, unlike the kill-switch and IP-leak toggles below,
        /// which use Firewall.
        /// </summary>
        public UseProxyResponse UseProxy(bool useProxy)
            => UseProxyAsync(useProxy).GetAwaiter().GetResult();

        public async Task<UseProxyResponse> UseProxyAsync(bool useProxy)
            => await provider.Vpn.UseProxyAsync(useProxy).ConfigureAwait(false);

        /// <summary>
        /// Enabling and disabling the kill switch are separate parameterless calls; the current
        /// state is read with GetKillSwitchState.
        /// </summary>
        public MethodResponse EnableKillSwitch()
            => EnableKillSwitchAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> EnableKillSwitchAsync()
            => await provider.Firewall.EnableKillSwitchAsync().ConfigureAwait(false);

        public MethodResponse DisableKillSwitch()
            => DisableKillSwitchAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> DisableKillSwitchAsync()
            => await provider.Firewall.DisableKillSwitchAsync().ConfigureAwait(false);

        public GetConnectionStateResponse GetConnectionState()
            => GetConnectionStateAsync().GetAwaiter().GetResult();

        public async Task<GetConnectionStateResponse> GetConnectionStateAsync()
            => await provider.Vpn.GetConnectionStateAsync().ConfigureAwait(false);

        public GetConnectedServerInfoResponse GetConnectedServerInfo()
            => GetConnectedServerInfoAsync().GetAwaiter().GetResult();

        public async Task<GetConnectedServerInfoResponse> GetConnectedServerInfoAsync()
            => await provider.Vpn.GetConnectedServerInfoAsync().ConfigureAwait(false);

        public MethodResponse EnablePreventIpLeak()
            => EnablePreventIpLeakAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> EnablePreventIpLeakAsync()
            => await provider.Firewall.EnablePreventIpLeakAsync().ConfigureAwait(false);

        public MethodResponse DisablePreventIpLeak()
            => DisablePreventIpLeakAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> DisablePreventIpLeakAsync()
            => await provider.Firewall.DisablePreventIpLeakAsync().ConfigureAwait(false);

        /// <summary>
        /// Permitting and removing a process both take the same ProcessRequest but return different
        /// response types.
        /// </summary>
        public PermitProcessResponse PermitProcess(ProcessRequest request)
            => PermitProcessAsync(request).GetAwaiter().GetResult();

        public async Task<PermitProcessResponse> PermitProcessAsync(ProcessRequest request)
            => await provider.Firewall.PermitProcessAsync(request).ConfigureAwait(false);

        public MethodResponse RemoveProcessPermit(ProcessRequest request)
            => RemoveProcessPermitAsync(request).GetAwaiter().GetResult();

        public async Task<MethodResponse> RemoveProcessPermitAsync(ProcessRequest request)
            => await provider.Firewall.RemoveProcessPermitAsync(request).ConfigureAwait(false);

        public MethodResponse EnableDnsMonitor()
            => EnableDnsMonitorAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> EnableDnsMonitorAsync()
            => await provider.Firewall.EnableDnsMonitorAsync().ConfigureAwait(false);

        public MethodResponse DisableDnsMonitor()
            => DisableDnsMonitorAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> DisableDnsMonitorAsync()
            => await provider.Firewall.DisableDnsMonitorAsync().ConfigureAwait(false);

        /// <summary>
        /// Returns a plain bool rather than a response object, so the caller sees only the value
        /// the provider awaits to.
        /// </summary>
        public bool GetKillSwitchState()
            => GetKillSwitchStateAsync().GetAwaiter().GetResult();

        public async Task<bool> GetKillSwitchStateAsync()
            => await provider.Firewall.GetKillSwitchStateAsync().ConfigureAwait(false);

        #region Fireshield
        /// <summary>
        /// Fireshield calls use provider.Fireshield. Build, Create and Delete return a plain
        /// MethodResponse rather than a specific response type.
        /// </summary>
        public MethodResponse EnableFireshield()
            => EnableFireshieldAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> EnableFireshieldAsync()
            => await provider.Fireshield.EnableFireshieldAsync().ConfigureAwait(false);

        public MethodResponse DisableFireshield()
            => DisableFireshieldAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> DisableFireshieldAsync()
            => await provider.Fireshield.DisableFireshieldAsync().ConfigureAwait(false);

        public GetCurrentFireshieldConfigResponse GetCurrentFireshieldConfig()
            => GetCurrentFireshieldConfigAsync().GetAwaiter().GetResult();

        public async Task<GetCurrentFireshieldConfigResponse> GetCurrentFireshieldConfigAsync()
            => await provider.Fireshield.GetCurrentFireshieldConfigAsync().ConfigureAwait(false);

        public MethodResponse ApplyCustomFireshieldConfig(ApplyCustomFireshieldConfigRequest request)
            => ApplyCustomFireshieldConfigAsync(request).GetAwaiter().GetResult();

        public async Task<MethodResponse> ApplyCustomFireshieldConfigAsync(ApplyCustomFireshieldConfigRequest request)
            => await provider.Fireshield.ApplyCustomFireshieldConfigAsync(request).ConfigureAwait(false);

        public MethodResponse BuildFireshieldConfig(BuildFireshieldConfigRequest request)
            => BuildFireshieldConfigAsync(request).GetAwaiter().GetResult();

        public async Task<MethodResponse> BuildFireshieldConfigAsync(BuildFireshieldConfigRequest request)
            => await provider.Fireshield.BuildFireshieldConfigAsync(request).ConfigureAwait(false);

        public MethodResponse CreateCategoriesFile(CreateCategoriesFileRequest request)
            => CreateCategoriesFileAsync(request).GetAwaiter().GetResult();

        public async Task<MethodResponse> CreateCategoriesFileAsync(CreateCategoriesFileRequest request)
            => await provider.Fireshield.CreateCategoriesFileAsync(request).ConfigureAwait(false);

        public MethodResponse CreateCategoryRulesFile(CreateCategoryRulesFileRequest request)
            => CreateCategoryRulesFileAsync(request).GetAwaiter().GetResult();

        public async Task<MethodResponse> CreateCategoryRulesFileAsync(CreateCategoryRulesFileRequest request)
            => await provider.Fireshield.CreateCategoryRulesFileAsync(request).ConfigureAwait(false);

        public MethodResponse DeleteFireshieldConfig()
            => DeleteFireshieldConfigAsync().GetAwaiter().GetResult();

        public async Task<MethodResponse> DeleteFireshieldConfigAsync()
            => await provider.Fireshield.DeleteFireshieldConfigAsync().ConfigureAwait(false);
        #endregion Fireshield

        public GetCurrentLogLevelResponse GetCurrentLogLevel()
            => GetCurrentLogLevelAsync().GetAwaiter().GetResult();

        public async Task<GetCurrentLogLevelResponse> GetCurrentLogLevelAsync()
            => await provider.SdkSettings.GetCurrentLogLevelAsync().ConfigureAwait(false);

        /// <summary>
        /// LogLevel here is the SDK's own enum, aliased at the top of the file to keep it apart
        /// from Microsoft.Extensions.Logging.LogLevel.
        /// </summary>
        public MethodResponse ConfigureLogLevel(LogLevel logLevel)
            => ConfigureLogLevelAsync(logLevel).GetAwaiter().GetResult();

        public async Task<MethodResponse> ConfigureLogLevelAsync(LogLevel logLevel)
            => await provider.SdkSettings.ConfigureLogLevelAsync(logLevel).ConfigureAwait(false);

        public MethodResponse SetAnalyticsEnabled(bool isEnabled)
            => SetAnalyticsEnabledAsync(isEnabled).GetAwaiter().GetResult();

        /// <summary>
        /// Analytics and reconnection settings go to provider.SdkSettings, like the log level
        /// calls.
        /// </summary>
        public async Task<MethodResponse> SetAnalyticsEnabledAsync(bool isEnabled)
            => await provider.SdkSettings.SetAnalyticsEnabled(isEnabled).ConfigureAwait(false);

        public async Task<IsReconnectionEnabledResponse> IsReconnectionEnabledAsync()
            => await provider.SdkSettings.IsReconnectionEnabled().ConfigureAwait(false);

        /// <summary>
        /// Block-bodied, but it blocks on the async call in the same way as the expression-bodied
        /// wrappers.
        /// </summary>
        public IsReconnectionEnabledResponse IsReconnectionEnabled()
        {
            return IsReconnectionEnabledAsync().GetAwaiter().GetResult();
        }

        public MethodResponse SetReconnectionEnabled(bool isEnabled)
            => SetReconnectionEnabledAsync(isEnabled).GetAwaiter().GetResult();

        public async Task<MethodResponse> SetReconnectionEnabledAsync(bool isEnabled)
            => await provider.SdkSettings.SetReconnectionEnabled(isEnabled).ConfigureAwait(false);

        /// <summary>
        /// Starts the event client on the calling thread and returns MethodResponse.OK once
        /// StartEventClient returns. An exception from StartEventClient propagates instead of
        /// becoming a failure response.
        /// </summary>
        public MethodResponse StartEventListener()
        {
            events.StartEventClient();
            return MethodResponse.OK;
        }

        /// <summary>
        /// Runs the same start on a thread-pool thread through Task.Run, so the caller is not
        /// blocked while the client starts. Exceptions surface when the task is awaited.
        /// </summary>
        public async Task<MethodResponse> StartEventListenerAsync()
            => await Task.Run(() =>
            {
                events.StartEventClient();
                return MethodResponse.OK;
            }).ConfigureAwait(false);

        /// <summary>
        /// Mirrors StartEventListener: OK is returned once StopEventClient returns, and any
        /// exception from it reaches the caller.
        /// </summary>
        public MethodResponse StopEventListener()
        {
            events.StopEventClient();
            return MethodResponse.OK;
        }

        /// <summary>
        /// Runs the stop on the thread pool, matching StartEventListenerAsync.
        /// </summary>
        public async Task<MethodResponse> StopEventListenerAsync()
            => await Task.Run(() =>
            {
                events.StopEventClient();
                return MethodResponse.OK;
            }).ConfigureAwait(false);
        #endregion VPN

        #region Dispose
        /// <summary>
        /// Runs managed cleanup, then suppresses finalization. This class declares no finalizer, so
        /// the suppression only affects derived types that add one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived classes override this to release their own resources. Passing false for
        /// disposing skips the managed cleanup and only marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // After a completed call, later Dispose calls return here, so events.Dispose is not
            // reached a second time.
            if (disposedValue)
                return;

            if (disposing)
            {
                // A failure while disposing the event provider is logged and not rethrown, so the
                // object still ends up marked disposed. Without a logger the exception is dropped
                // silently.
                try
                {
                    events.Dispose();
                }
                catch (Exception ex)
                {
                    logger?.LogError(ex, "Dispose unexpectedly failed.");
                }
            }

            // Set whether cleanup succeeded or failed, so a failed dispose is not retried by a
            // later call.
            disposedValue = true;
        }
        #endregion Dispose
    }
}
