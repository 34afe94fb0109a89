/*
 * Exposes three procedures that switch the firewall's manual domain bypass list on or off and hand
 * it a new set of domains. Each one first checks SdkProvider.IsInitialized and, if it is false,
 * returns NotInitialized without touching the firewall. The debug line is written only after the
 * firewall call returns, so a call that throws leaves no log entry and returns no OK.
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
    internal class BypassDomainsController(ILogger<BypassDomainsController> logger) : ControllerBase(logger)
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

            SdkProvider.Firewall.ManualBypassDomains.Enable();
            logger.LogDebug("Enable manual bypass domains.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse Disable()
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            SdkProvider.Firewall.ManualBypassDomains.Disable();
            logger.LogDebug("Disable manual bypass domains.");
            return MethodResponse.OK;
        }

        [Procedure]
        public MethodResponse UpdateBypassDomains(UpdateBypassDomainsRequest request)
        {
            if (!SdkProvider.IsInitialized)
            {
                return MethodResponse.NotInitialized;
            }

            // request.Domains is passed through as given, and the log joins the same list with
            // commas, e.g. a.com and b.net log as "a.com, b.net".
            SdkProvider.Firewall.ManualBypassDomains.UpdateDomains(request.Domains);
            logger.LogDebug("Update manual bypass domains: {domains}", string.Join(", ", request.Domains));
            return MethodResponse.OK;
        }

        /// <summary>
        /// Supplies a new BypassDomainsResponse as this controller's response item.
        /// </summary>
        public override IItem CreateResponseItem() => new BypassDomainsResponse();
    }
}
