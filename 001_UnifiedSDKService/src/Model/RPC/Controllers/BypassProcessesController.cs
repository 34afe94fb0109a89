/*
 * Exposes three procedures that switch the firewall's manual process bypass list on or off and
 * replace the processes it holds. Every procedure returns NotInitialized without reaching the
 * firewall while SdkProvider is not initialized. Process paths pass through
 * Helpers.ValidateProcessPaths before the firewall sees them, and the debug log is written only
 * after the firewall call succeeds.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Tunnel;

namespace UnifiedSDK.Service.Model.RPC.Controllers
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [Controller]
    internal class BypassProcessesController(ILogger<BypassProcessesController> logger) : ControllerBase(logger)
    {
        /// <summary>
        /// Holds the same logger instance the base constructor stores as Logger.
        /// </summary>
        private readonly ILogger logger = logger;

        [Procedure]
        public MethodResponse Enable()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.Firewall.ManualBypassProcesses.Enable();
            logger.LogDebug("Enable manual bypass processes.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse Disable()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.Firewall.ManualBypassProcesses.Disable();
            logger.LogDebug("Disable manual bypass processes.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse UpdateBypassProcesses(UpdateBypassProcessesRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            // Validation runs before the update, so if it throws, this call never reaches
            // UpdateProcesses and nothing is logged.
            Helpers.ValidateProcessPaths(request.Processes);
            SdkProvider.Firewall.ManualBypassProcesses.UpdateProcesses(request.Processes);
            logger.LogDebug("Update manual bypass processes: {processes}", string.Join(", ", request.Processes));
            return MethodResponse.OK;
        }

        /// <summary>
        /// Supplies a new BypassProcessesResponse as this controller's response item.
        /// </summary>
        public override IItem CreateResponseItem() => new BypassProcessesResponse();
    }
}
