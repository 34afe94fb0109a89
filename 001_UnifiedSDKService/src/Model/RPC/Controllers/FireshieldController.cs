/*
 * Exposes procedures that turn the Fireshield feature on and off, build or apply its
 * configuration, write its categories and category-rules files, read the current configuration and
 * delete it. Every procedure first checks SdkProvider.IsInitialized and, if it is false, returns
 * NotInitialized without calling Fireshield. Otherwise it forwards any request object unchanged to
 * SdkProvider.Fireshield, writes a debug line and returns OK. GetCurrentFireshieldConfig is the
 * one procedure that returns data: it hands back Fireshield's own response.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Fireshield;
using UnifiedSDK.Tunnel;

namespace UnifiedSDK.Service.Model.RPC.Controllers
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [Controller]
    internal class FireshieldController : ControllerBase, IDisposable
    {
        /// <summary>
        /// Holds the same logger instance the base class stores as Logger.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Set by the first Dispose call, so repeated disposal does nothing.
        /// </summary>
        private bool disposedValue;

        public FireshieldController(ILogger<FireshieldController> logger) : base(logger)
        {
            this.logger = logger;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(disposing: true);
            // Suppressing finalization has no effect here, because the class declares no
            // finalizer.
            GC.SuppressFinalize(this);
        }

        #endregion

        [Procedure]
        public MethodResponse Enable()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.Fireshield.Enable();
            logger.LogDebug("Enable fireshield.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse Disable()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.Fireshield.Disable();
            logger.LogDebug("Disable fireshield.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse BuildFireshieldConfig(BuildFireshieldConfigRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            // The request is not checked in this method, so any validation comes from Fireshield.
            // An exception there skips both the log line and the OK return.
            SdkProvider.Fireshield.BuildFireshieldConfig(request);
            logger.LogDebug("Build fireshield config.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse ApplyCustomFireshieldConfig(ApplyCustomFireshieldConfigRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            // A custom configuration arrives as its own request type, separate from the one for
            // building a configuration, and is forwarded unchanged.
            SdkProvider.Fireshield.ApplyCustomFireshieldConfig(request);
            logger.LogDebug("Apply custom fireshield config.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse CreateCategoriesFile(CreateCategoriesFileRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            // The categories file and the category-rules file are written by separate procedures,
            // each taking its own request.
            SdkProvider.Fireshield.CreateCategoriesFile(request);
            logger.LogDebug("Create fireshield categories file.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse CreateCategoryRulesFile(CreateCategoryRulesFileRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.Fireshield.CreateCategoryRulesFile(request);
            logger.LogDebug("Create fireshield category rules file.");
            return MethodResponse.OK;
        }

        [Procedure]
        public GetCurrentFireshieldConfigResponse GetCurrentFireshieldConfig()
        {
            if (!SdkProvider.IsInitialized)
            {
                // NotInitialized is wrapped so the typed response is returned on every path.
                return new GetCurrentFireshieldConfigResponse(MethodResponse.NotInitialized);
            }

            var response = SdkProvider.Fireshield.GetCurrentFireshieldConfig();
            logger.LogDebug("Get current fireshield config.");
            return response;
        }

        [Procedure]
        public MethodResponse DeleteFireshieldConfig()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            // Deletion takes no request and returns plain OK once Fireshield returns.
            SdkProvider.Fireshield.DeleteFireshieldConfig();
            logger.LogDebug("Delete fireshield config.");
            return MethodResponse.OK;
        }

        /// <summary>
        /// Supplies a new FireshieldResponse as this controller's response item.
        /// </summary>
        public override IItem CreateResponseItem() => new FireshieldResponse();

        /// <summary>
        /// Only sets disposedValue the first time; no resources are released.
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
