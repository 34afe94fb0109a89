// Written for the client's services (no file held it): the client's access to UnifiedSDK.Service
// through UnifiedSDK.Core's SDK: the service's initialization when it answers it has none (with the
// BackendUri and CarrierId of the settings file), the access token (signed in once with the method
// and token of the settings file, "anonymous" with this device's hash unless set otherwise, then kept
// there), the protocol of the Protocol setting ("auto": ChameleonAutomatic), and the translation of
// pipe and service failures into the exceptions the screens catch. Establish is raised each time the
// client signs in to the service.
using System;
using System.IO;
using System.Threading.Tasks;
using Foundation.Common.Settings;
using Foundation.Rpc.Client;
using Foundation.Sdk;
using UnifiedSDK;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using Vpn.Client.Services.UserSettings;

namespace Vpn.Client.Services.Sdk
{
    public sealed class VpnSession : IServiceCommunication
    {
        private readonly ISetting<string> accessToken;
        private readonly ISetting<string> loginMethod;
        private readonly ISetting<string> loginToken;
        private readonly ISetting<string> backendUri;
        private readonly ISetting<string> carrierId;
        private readonly IProductInstance productInstance;
        private readonly IUserSettingsService userSettings;

        public VpnSession(SDK sdk, JsonSettingsStore store, IProductInstance productInstance, IUserSettingsService userSettings)
        {
            Sdk = sdk;
            this.productInstance = productInstance;
            this.userSettings = userSettings;
            accessToken = store.Setting<string>("AccessToken");
            loginMethod = store.Setting("LoginMethod", "anonymous");
            loginToken = store.Setting<string>("LoginToken");
            backendUri = store.Setting<string>("BackendUri");
            carrierId = store.Setting<string>("CarrierId");
        }

        public event EventHandler Establish;

        public SDK Sdk { get; }

        // The protocols UnifiedSDK.Service gets credentials for (its Vpn.GetCredentials refuses the
        // others), besides ChameleonAutomatic, which is "auto".
        internal static readonly Protocol[] ServiceProtocols =
        [
            Protocol.ChameleonUdp, Protocol.ChameleonTcp, Protocol.Obfsproxy, Protocol.Quic,
            Protocol.TcpTunnel80, Protocol.TcpTunnel443, Protocol.UdpTunnel,
        ];

        public Protocol Protocol =>
            Enum.TryParse(userSettings.Protocol.Value, true, out Protocol protocol) && ServiceProtocols.Contains(protocol)
                ? protocol
                : Protocol.ChameleonAutomatic;

        public async Task<string> GetAccessTokenAsync()
        {
            if (string.IsNullOrEmpty(accessToken.Value))
            {
                var state = await CallAsync(() => Sdk.GetConnectionStateAsync()).ConfigureAwait(false);
                if (state.Result == ResponseResult.ServiceNotInitialized)
                {
                    await CallAsync(() => Sdk.InitializeAsync(new InitializeRequest
                    {
                        BaseUri = backendUri.Value,
                        CarrierId = carrierId.Value,
                        AppVersion = productInstance.Version.ToString(),
                        DeviceId = productInstance.DeviceHash.Value,
                        DeviceName = Environment.MachineName,
                    })).ConfigureAwait(false);
                }

                var token = string.IsNullOrEmpty(loginToken.Value) ? productInstance.DeviceHash.Value : loginToken.Value;
                var response = await CallAsync(() => Sdk.LoginAsync(loginMethod.Value, token)).ConfigureAwait(false);
                accessToken.Value = response.AccessToken;
                Establish?.Invoke(this, EventArgs.Empty);
            }

            return accessToken.Value;
        }

        /// <summary>
        /// Runs an SDK call: an unreachable service (the SDK's ConnectionTimeout) is a
        /// ServiceUnavailableException, an error the service answers a ServiceCommunicationException.
        /// </summary>
        public async Task<T> CallAsync<T>(Func<Task<T>> call)
        {
            try
            {
                return await call().ConfigureAwait(false);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is OperationCanceledException
                || (e is SdkException sdk && sdk.Response?.Error?.Result == ResponseResult.ConnectionTimeout))
            {
                throw new ServiceUnavailableException("UnifiedSDK.Service cannot be reached.", e);
            }
            catch (SdkException e)
            {
                throw new ServiceCommunicationException(e.Message, e);
            }
        }
    }
}
