/*
 * Turns each VPN operation into one message for a shared ControllerProvider and picks the matching
 * part out of the reply. Each method logs its call at debug level, puts one command into a
 * VpnRequest on a new RootRequest, and awaits SendMessageAsync. All but StartVpnAsync then return
 * the part of response.Vpn named like the command they set. StartVpnAsync can also add firewall
 * and throttling sections to the same message, and it hands back the whole RootResponse. The class
 * holds only its two readonly fields and keeps no state between calls.
 */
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
        /// The constructor stores this as given; if it is null, each call fails at SendMessageAsync
        /// with NullReferenceException.
        /// </summary>
        private readonly ControllerProvider provider;
        /// <summary>
        /// Optional: every use goes through ?., so a null logger turns logging off.
        /// </summary>
        private readonly ILogger logger;
        internal VpnControllerProvider(ControllerProvider provider, ILogger logger)
        {
            this.provider = provider;
            this.logger = logger;
        }
        internal async Task<InitializeResponse> InitializeAsync(InitializeRequest request)
        {
            // The debug entry records only the method name, never the request contents.
            logger?.LogDebug(nameof(InitializeAsync) + " called.");
            // ConfigureAwait(false) lets the rest of the method run on any thread instead of the
            // caller's captured context, which avoids deadlocks when callers block on the task.
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    Initialize = request
                }
            }).ConfigureAwait(false);
            // If the reply lacks a Vpn part, reading it here raises NullReferenceException; if the
            // Vpn part lacks Initialize, the method returns null. The same lookup rule holds for
            // each method below that reads response.Vpn.
            return response.Vpn.Initialize;
        }
        /// <summary>
        /// Sends its request as the GetCurrentUser command, so the method name and the command name
        /// differ.
        /// </summary>
        internal async Task<GetCurrentUserResponse> GetUserInfoAsync(GetCurrentUserRequest request)
        {
            logger?.LogDebug(nameof(GetUserInfoAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetCurrentUser = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetCurrentUser;
        }
        internal async Task<LoginResponse> LoginAsync(LoginRequest request)
        {
            logger?.LogDebug(nameof(LoginAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    Login = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.Login;
        }
        internal async Task<LogoutResponse> LogoutAsync(LogoutRequest request)
        {
            logger?.LogDebug(nameof(LogoutAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    Logout = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.Logout;
        }
        internal async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemainingTrafficRequest request)
        {
            logger?.LogDebug(nameof(GetRemainingTrafficAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetRemainingTraffic = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetRemainingTraffic;
        }
        internal async Task<GetApplicationConfigResponse> GetApplicationConfigAsync(GetApplicationConfigRequest request)
        {
            logger?.LogDebug(nameof(GetApplicationConfigAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetApplicationConfig = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetApplicationConfig;
        }
        internal async Task<GetLocationsResponse> GetLocationsAsync(GetLocationsRequest request)
        {
            logger?.LogDebug(nameof(GetLocationsAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetLocations = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetLocations;
        }
        internal async Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsRequest request)
        {
            logger?.LogDebug(nameof(GetCredentialsAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetCredentials = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetCredentials;
        }
        /// <summary>
        /// The two extra requests go into the same RootRequest as the start command, so all three
        /// travel in a single message. They are passed on as given, null included.
        /// </summary>
        internal async Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest, ThrottlingRequest throttlingRequest)
        {
            logger?.LogDebug(nameof(StartVpnAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    StartVpn = request
                },
                Firewall = firewallRequest,
                Throttling = throttlingRequest
            }).ConfigureAwait(false);
            // Returns the whole reply instead of response.Vpn.StartVpn, so the caller can read its
            // other sections and must itself handle a missing Vpn part.
            return response;
        }
        internal async Task<StartVpnSessionResponse> StartVpnSessionAsync(StartVpnSessionRequest request)
        {
            logger?.LogDebug(nameof(StartVpnSessionAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    StartVpnSession = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.StartVpnSession;
        }
        internal async Task<StopVpnResponse> StopVpnAsync(StopVpnRequest request)
        {
            logger?.LogDebug(nameof(StopVpnAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    StopVpn = request
                }
            }).ConfigureAwait(false);
            return response.Vpn.StopVpn;
        }
        /// <summary>
        /// Builds the UseProxyRequest itself from the flag, so callers pass a bool rather than a
        /// request object.
        /// </summary>
        internal async Task<UseProxyResponse> UseProxyAsync(bool useProxy)
        {
            logger?.LogDebug(nameof(UseProxyAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    UseProxy = new UseProxyRequest { UseProxy = useProxy }
                }
            }).ConfigureAwait(false);
            return response.Vpn.UseProxy;
        }
        /// <summary>
        /// Takes no argument: a fresh EmptyRequest set on GetConnectionState serves as the command
        /// marker.
        /// </summary>
        internal async Task<GetConnectionStateResponse> GetConnectionStateAsync()
        {
            logger?.LogDebug(nameof(GetConnectionStateAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetConnectionState = new EmptyRequest()
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetConnectionState;
        }
        /// <summary>
        /// Same pattern as GetConnectionStateAsync, with the EmptyRequest set on
        /// GetConnectedServerInfo and that part of the reply returned.
        /// </summary>
        internal async Task<GetConnectedServerInfoResponse> GetConnectedServerInfoAsync()
        {
            logger?.LogDebug(nameof(GetConnectedServerInfoAsync) + " called.");
            var response = await provider.SendMessageAsync(new RootRequest
            {
                Vpn = new VpnRequest
                {
                    GetConnectedServerInfo = new EmptyRequest()
                }
            }).ConfigureAwait(false);
            return response.Vpn.GetConnectedServerInfo;
        }
    }
}
