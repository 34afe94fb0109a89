/*
 * Wraps each VPN operation as one round trip through a shared ControllerProvider. Every method
 * logs its own name at debug level and puts its request into a single slot of a VpnRequest inside
 * a new RootRequest. It then awaits SendMessageAsync and reads the matching slot back from the
 * reply's Vpn section. Only the provider and logger are held, so calls don't depend on each other
 * and this code enforces no call order. StartVpnAsync differs from the rest: it sends firewall and
 * throttling requests in the same RootRequest and returns the whole reply.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;

namespace UnifiedSDK.Core.RPC.Providers
{
    internal class VpnControllerProvider
    {
        /// <summary>
        /// The single transport that every method here sends through; the constructor guarantees it
        /// is never null.
        /// </summary>
        private readonly ControllerProvider _provider;
        /// <summary>
        /// May be null; every call site uses the null-conditional operator, so a null logger just
        /// turns logging off.
        /// </summary>
        private readonly ILogger _logger;

        internal VpnControllerProvider(ControllerProvider provider, ILogger logger)
        {
            // Rejecting a null provider here means later calls never fail on a null transport
            // mid-operation.
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _logger = logger;
        }

        internal async Task<InitializeResponse> InitializeAsync(InitializeRequest request)
        {
            _logger?.LogDebug(nameof(InitializeAsync));
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context, the same pattern used by every method below.
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { Initialize = request }
            }).ConfigureAwait(false);
            // If the reply has no Vpn section, this dereference throws NullReferenceException; the
            // same holds for each method below that reads response.Vpn.
            return response.Vpn.Initialize;
        }

        internal async Task<GetCurrentUserResponse> GetUserInfoAsync(GetCurrentUserRequest request)
        {
            _logger?.LogDebug(nameof(GetUserInfoAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetCurrentUser = request }
            }).ConfigureAwait(false);
            return response.Vpn.GetCurrentUser;
        }

        internal async Task<LoginResponse> LoginAsync(LoginRequest request)
        {
            _logger?.LogDebug(nameof(LoginAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { Login = request }
            }).ConfigureAwait(false);
            return response.Vpn.Login;
        }

        internal async Task<LogoutResponse> LogoutAsync(LogoutRequest request)
        {
            _logger?.LogDebug(nameof(LogoutAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { Logout = request }
            }).ConfigureAwait(false);
            return response.Vpn.Logout;
        }

        internal async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemainingTrafficRequest request)
        {
            _logger?.LogDebug(nameof(GetRemainingTrafficAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetRemainingTraffic = request }
            }).ConfigureAwait(false);
            return response.Vpn.GetRemainingTraffic;
        }

        internal async Task<GetApplicationConfigResponse> GetApplicationConfigAsync(GetApplicationConfigRequest request)
        {
            _logger?.LogDebug(nameof(GetApplicationConfigAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetApplicationConfig = request }
            }).ConfigureAwait(false);
            return response.Vpn.GetApplicationConfig;
        }

        internal async Task<GetLocationsResponse> GetLocationsAsync(GetLocationsRequest request)
        {
            _logger?.LogDebug(nameof(GetLocationsAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetLocations = request }
            }).ConfigureAwait(false);
            return response.Vpn.GetLocations;
        }

        internal async Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsRequest request)
        {
            _logger?.LogDebug(nameof(GetCredentialsAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetCredentials = request }
            }).ConfigureAwait(false);
            return response.Vpn.GetCredentials;
        }

        /// <summary>
        /// Combines the VPN start with the firewall and throttling requests in one RootRequest, so
        /// all three travel in a single message rather than three separate calls. Either extra
        /// request may be passed as whatever the caller has, and it is placed in the message as
        /// given.
        /// </summary>
        internal async Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest, ThrottlingRequest throttlingRequest)
        {
            _logger?.LogDebug(nameof(StartVpnAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { StartVpn = request },
                Firewall = firewallRequest,
                Throttling = throttlingRequest
            }).ConfigureAwait(false);
            // The full RootResponse is returned instead of response.Vpn.StartVpn so the caller can
            // inspect the Vpn, Firewall and Throttling results together. This method therefore
            // never dereferences response.Vpn itself.
            return response;
        }

        internal async Task<StartVpnSessionResponse> StartVpnSessionAsync(StartVpnSessionRequest request)
        {
            _logger?.LogDebug(nameof(StartVpnSessionAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { StartVpnSession = request }
            }).ConfigureAwait(false);
            return response.Vpn.StartVpnSession;
        }

        internal async Task<StopVpnResponse> StopVpnAsync(StopVpnRequest request)
        {
            _logger?.LogDebug(nameof(StopVpnAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { StopVpn = request }
            }).ConfigureAwait(false);
            return response.Vpn.StopVpn;
        }

        /// <summary>
        /// Unlike the others, this builds its own UseProxyRequest from the bool, so callers pass
        /// only the flag, e.g. true becomes UseProxyRequest { UseProxy = true }.
        /// </summary>
        internal async Task<UseProxyResponse> UseProxyAsync(bool useProxy)
        {
            _logger?.LogDebug(nameof(UseProxyAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { UseProxy = new UseProxyRequest { UseProxy = useProxy } }
            }).ConfigureAwait(false);
            return response.Vpn.UseProxy;
        }

        /// <summary>
        /// Takes no arguments; an EmptyRequest fills the GetConnectionState slot so the message
        /// still names the operation even though it carries no parameters.
        /// </summary>
        internal async Task<GetConnectionStateResponse> GetConnectionStateAsync()
        {
            _logger?.LogDebug(nameof(GetConnectionStateAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetConnectionState = new EmptyRequest() }
            }).ConfigureAwait(false);
            return response.Vpn.GetConnectionState;
        }

        /// <summary>
        /// Same shape as GetConnectionStateAsync: an EmptyRequest fills the GetConnectedServerInfo
        /// slot and only that slot of the reply is returned.
        /// </summary>
        internal async Task<GetConnectedServerInfoResponse> GetConnectedServerInfoAsync()
        {
            _logger?.LogDebug(nameof(GetConnectedServerInfoAsync));
            var response = await _provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest { GetConnectedServerInfo = new EmptyRequest() }
            }).ConfigureAwait(false);
            return response.Vpn.GetConnectedServerInfo;
        }
    }
}
