/*
 * Exposes VPN operations on the SDK as async methods that pass their arguments unchanged to
 * AppCore.Vpn and return whatever response it produces. StartSdkAsync goes through StartVpnAsync
 * rather than calling AppCore.Vpn itself. Each await uses ConfigureAwait(false), so the code after
 * it does not resume on the caller's synchronization context.
 */
using System;
using System.Threading.Tasks;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;

namespace UnifiedSDK
{
    public partial class SDK : IDisposable
    {
        #region EventHandlers

        public async Task<RootResponse> StartSdkAsync(
            StartVpnRequest request,
            ThrottlingRequest throttlingRequest)
            => await StartVpnAsync(request, null, throttlingRequest).ConfigureAwait(false);

        public async Task<RootResponse> StartVpnAsync(
            StartVpnRequest request,
            FirewallRequest firewallRequest,
            ThrottlingRequest throttlingRequest)
        {
            return await AppCore.Vpn
                .StartVpnAsync(request, firewallRequest, throttlingRequest)
                .ConfigureAwait(false);
        }

        public async Task<StartVpnSessionResponse> StartVpnSessionAsync(
            StartVpnSessionRequest request)
        {
            return await AppCore.Vpn
                .StartVpnSessionAsync(request)
                .ConfigureAwait(false);
        }

        public async Task<StopVpnResponse> StopVpnAsync(StopVpnRequest request)
        {
            return await AppCore.Vpn
                .StopVpnAsync(request)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The flag is passed through as given, with no check of the current VPN state.
        /// </summary>
        public async Task<UseProxyResponse> UseProxyAsync(bool useProxy)
        {
            return await AppCore.Vpn
                .UseProxyAsync(useProxy)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
