using System;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Fireshield;
using UnifiedSDK.Core.RPC.SdkSettings;
using UnifiedSDK.Core.RPC.Vpn;
using GetCredentialsRequest = UnifiedSDK.Core.RPC.Vpn.GetCredentialsRequest;
using GetCredentialsResponse = UnifiedSDK.Core.RPC.Vpn.GetCredentialsResponse;
using GetLocationsRequest = UnifiedSDK.Core.RPC.Vpn.GetLocationsRequest;
using GetLocationsResponse = UnifiedSDK.Core.RPC.Vpn.GetLocationsResponse;
using GetRemainingTrafficRequest = UnifiedSDK.Core.RPC.Vpn.GetRemainingTrafficRequest;
using GetRemainingTrafficResponse = UnifiedSDK.Core.RPC.Vpn.GetRemainingTrafficResponse;
using InitializeRequest = UnifiedSDK.Core.RPC.Vpn.InitializeRequest;
using InitializeResponse = UnifiedSDK.Core.RPC.Vpn.InitializeResponse;

namespace UnifiedSDK
{
    public partial class SDK : IDisposable
    {
        /// <summary>
        /// Builds a credentials request from a DNS choice. A non-empty userDns wins: it is sent as
        /// UserDns and CustomDns is left null. Only when userDns is null or empty is dnsServer
        /// sent, and then only if it has a non-null Name; otherwise neither DNS field is set. Only
        /// the profile's name is sent, and a null profile sends no profile.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(string accessToken, Protocol protocol, VpnNode vpnNode, bool withCertificate, CustomProfile profile, string userDns, DnsServer dnsServer)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, so a UI thread blocking on the result does not deadlock. The same holds for
            // every call below.
            return await GetCredentialsAsync(new GetCredentialsRequest
            {
                AccessToken = accessToken,
                Protocol = protocol,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                CustomDns = string.IsNullOrEmpty(userDns) ? (dnsServer?.Name != null ? dnsServer : null) : null,
                UserDns = string.IsNullOrEmpty(userDns) ? null : userDns,
                Profile = profile?.Name
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a credentials request for a debug location. The profile argument is accepted but
        /// never copied into the request, so no profile is sent from this overload. country, region
        /// and state are passed through unchecked, so null values reach the service as they are.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(string accessToken, Protocol protocol, VpnNode vpnNode, bool withCertificate, CustomProfile profile, bool isDebug, string country, string region, string state)
        {
            return await GetCredentialsAsync(new GetCredentialsRequest
            {
                Protocol = protocol,
                AccessToken = accessToken,
                VpnNode = vpnNode,
                WithCertificate = withCertificate,
                IsDebug = isDebug,
                DebugCountry = country,
                DebugRegion = region,
                DebugState = state
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Every credentials overload ends here, and the request goes unchanged to the background
        /// service over a remote call.
        /// </summary>
        public async Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsRequest request)
        {
            return await _rpcInstance.Vpn.GetCredentialsAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets an element containing the list of locations and their nodes.
        /// </summary>
        public async Task<GetLocationsResponse> GetLocationsAsync(string accessToken, Protocol protocol)
        {
            return await GetLocationsAsync(new GetLocationsRequest
            {
                AccessToken = accessToken,
                Protocol = protocol
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets an element containing the list of locations and their nodes.
        /// </summary>
        public async Task<GetLocationsResponse> GetLocationsAsync(GetLocationsRequest request)
        {
            return await _rpcInstance.Vpn.GetLocationsAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the amount of remaining traffic for the user associated with the specified access token.
        /// </summary>
        public async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(string token)
        {
            return await GetRemainingTrafficAsync(new GetRemainingTrafficRequest
            {
                AccessToken = token
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the amount of remaining traffic for the user associated with the specified access token.
        /// In the request object you must specify the user's access token.
        /// </summary>
        public async Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemainingTrafficRequest request)
        {
            return await _rpcInstance.Vpn.GetRemainingTrafficAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the information of the user associated with the specified access token.
        /// </summary>
        public async Task<GetCurrentUserResponse> GetUserInfoAsync(string token)
        {
            return await GetUserInfoAsync(new GetCurrentUserRequest
            {
                AccessToken = token
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the information of the user associated with the specified access token.
        /// In the request object you must specify the user's access token.
        /// </summary>
        public async Task<GetCurrentUserResponse> GetUserInfoAsync(GetCurrentUserRequest request)
        {
            return await _rpcInstance.Vpn.GetUserInfoAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets an element containing the server settings.
        /// </summary>
        public async Task<InitializeResponse> InitializeAsync()
        {
            // The request always carries the partner credentials held by this instance, so callers
            // cannot supply their own.
            return await InitializeAsync(new InitializeRequest
            {
                Partner = _partnerCredentials
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets an element containing the server settings.
        /// </summary>
        private async Task<InitializeResponse> InitializeAsync(InitializeRequest request)
        {
            return await _rpcInstance.Vpn.InitializeAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the current settings of the FireShield cybersecurity feature.
        /// </summary>
        public async Task<GetCurrentFireshieldConfigResponse> GetFireshieldConfigurationAsync()
        {
            // Takes no access token; the service answers with whatever Fireshield configuration it
            // currently holds.
            return await _rpcInstance.Fireshield.GetCurrentFireshieldConfigAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the current library log level.
        /// </summary>
        public async Task<GetCurrentLogLevelResponse> GetCurrentLogLevelAsync()
        {
            return await _rpcInstance.SdkSettings.GetCurrentLogLevelAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the state of the killswitch from firewall.
        /// </summary>
        public async Task<bool> GetKillSwitchStateFromFirewallAsync()
        {
            // Reports the kill-switch state as the firewall component sees it, returned as a plain
            // bool.
            return await _rpcInstance.Firewall.GetKillSwitchStateAsync().ConfigureAwait(false);
        }
    }
}
