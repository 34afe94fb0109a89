/*
 * Exposes procedures to fetch named configurations from SdkProvider.ConfigurationProvider and to
 * reset them. Both first require an initialized SDK, and fetching also requires a non-empty access
 * token before the provider is called. Disposal only marks the instance as disposed.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Configuration;
using UnifiedSDK.Tunnel;

namespace UnifiedSDK.Service.Model.RPC.Controllers
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [Controller]
    internal class ConfigurationController : ControllerBase, IDisposable
    {
        private readonly ILogger logger;

        private bool disposedValue;

        public ConfigurationController(ILogger<ConfigurationController> logger) : base(logger)
        {
            this.logger = logger;
        }

        [Procedure]
        public FetchConfigsResponse FetchConfigs(FetchConfigsRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                // Wraps NotInitialized in a FetchConfigsResponse so the declared return type holds
                // on every path.
                return new FetchConfigsResponse(MethodResponse.NotInitialized);
            }

            // A null or empty token is turned away with NotAuthorized before the provider is
            // called.
            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return new FetchConfigsResponse(MethodResponse.NotAuthorized);
            }

            // The provider's response is returned as is; the log line afterwards only lists the
            // requested config names.
            var response = SdkProvider.ConfigurationProvider.FetchConfigs(request);

            logger.LogDebug("Fetch configs: {configs}", string.Join(", ", request.ConfigNames));
            return response;
        }

        [Procedure]
        public MethodResponse ResetConfigs()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.ConfigurationProvider.ResetConfigs();

            logger.LogDebug("Reset configs");
            return MethodResponse.OK;
        }

        #region IDisposable

        public void Dispose()
        {
            // Standard dispose pattern; suppressing finalization has no effect here, because the
            // class declares no finalizer.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public override IItem CreateResponseItem() => new ConfigurationResponse();

        /// <summary>
        /// Only sets disposedValue the first time; no resources are released, and later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
    }
}
