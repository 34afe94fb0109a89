using System;
using Newtonsoft.Json;
using UnifiedSDK.Abstract;
using UnifiedSDK.Core;
using UnifiedSDK.Core.InteropServices;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.SdkSettings;
using UnifiedSDK.Core.RPC.System;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Core.Utils;
#if NET40
using UnifiedSDK.Utils.Extensions;
#endif
#region Interop

namespace UnifiedSDK
{
    public partial class SDK : IDisposable
    {
        /// <inheritdoc cref="Vpn.InitializeAsync(InitializeRequest)"/>
        public async System.Threading.Tasks.Task<InitializeResponse> InitializeAsync(InitializeRequest request) => await _grpcClient.Vpn.InitializeAsync(request).ConfigureAwait(false);

        /// <inheritdoc cref="LoginAsync(LoginRequest)"/>
        public async System.Threading.Tasks.Task<LoginResponse> LoginAsync(string method, string token) => await LoginAsync(new LoginRequest
        {
            Method = method,
            Token = token,
        }).ConfigureAwait(false);

        /// <inheritdoc cref="Vpn.LoginAsync(LoginRequest)"/>
        public async System.Threading.Tasks.Task<LoginResponse> LoginAsync(LoginRequest request) => await _grpcClient.Vpn.LoginAsync(request).ConfigureAwait(false);

        /// <inheritdoc cref="Vpn.StartVpnAsync(StartVpnRequest, FirewallRequest, ThrottlingRequest)"/>
        public async System.Threading.Tasks.Task<StartVpnResponse> StartVpnAsync(string accessToken,
            Credentials credentials,
            bool enableKillSwitch = false,
            bool enableTunnelLogging = false) => await StartVpnAsync(new StartVpnRequest
            {
                AccessToken = accessToken,
                Credentials = credentials,
                EnableKillSwitch = enableKillSwitch,
                EnableTunnelLogging = enableTunnelLogging
            }).ConfigureAwait(false);

        /// <inheritdoc cref="Vpn.StartVpnAsync(StartVpnRequest, FirewallRequest, ThrottlingRequest)"/>
        public async System.Threading.Tasks.Task<StartVpnResponse> StartVpnAsync(StartVpnRequest request) =>
                                                              (await StartVpnAsync(request, null, null).ConfigureAwait(false)).Vpn.StartVpn;

        /// <inheritdoc cref="Vpn.StartVpnAsync(StartVpnRequest, FirewallRequest, ThrottlingRequest)"/>
        public async System.Threading.Tasks.Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest firewallRequest) =>
                                                              await StartVpnAsync(request, firewallRequest, null).ConfigureAwait(false);

        /// <inheritdoc cref="SdkSettings.SetReconnectionEnabled(bool)"/>
        public async System.Threading.Tasks.Task<MethodResponse> SetReconnectionEnabled(bool isEnabled) => await _grpcClient.SdkSettings.SetReconnectionEnabled(isEnabled).ConfigureAwait(false);

        /// <inheritdoc cref="SdkSettings.IsReconnectionEnabled"/>
        public async System.Threading.Tasks.Task<IsReconnectionEnabledResponse> IsReconnectionEnabledAsync() => await _grpcClient.SdkSettings.IsReconnectionEnabled().ConfigureAwait(false);

        /// <inheritdoc cref="SdkSettings.SetAnalyticsEnabled(bool)"/>
        public async System.Threading.Tasks.Task<MethodResponse> SetAnalyticsEnabledAsync(bool isEnabled) => await _grpcClient.SdkSettings.SetAnalyticsEnabled(isEnabled).ConfigureAwait(false);

        /// <inheritdoc cref="Vpn.LogoutAsync(LogoutRequest)"/>
        public async System.Threading.Tasks.Task<LogoutResponse> LogoutAsync(string token) => await LogoutAsync(new LogoutRequest { AccessToken = token }).ConfigureAwait(false);

        /// <inheritdoc cref="Vpn.LogoutAsync(LogoutRequest)"/>
        public async System.Threading.Tasks.Task<LogoutResponse> LogoutAsync(LogoutRequest request) => await _grpcClient.Vpn.LogoutAsync(request).ConfigureAwait(false);

        /// <inheritdoc cref="Firewall.PermitProcessAsync(ProcessRequest)"/>
        public async System.Threading.Tasks.Task<PermitProcessResponse> PermitProcessAsync(ProcessRequest request) => await _grpcClient.Firewall.PermitProcessAsync(request).ConfigureAwait(false);

        /// <inheritdoc cref="Firewall.RemoveProcessPermitAsync(ProcessRequest)"/>
        public async System.Threading.Tasks.Task<MethodResponse> RemoveProcessPermitAsync(ProcessRequest request) => await _grpcClient.Firewall.RemoveProcessPermitAsync(request).ConfigureAwait(false);
    }
}


#endregion
