/*
 * Catch-all handler that accepts every management row and only writes it to the debug log; it has
 * to be registered last, because the dispatcher stops at the first handler that accepts a row.
 */
using Microsoft.Extensions.Logging;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers
{
    internal sealed class ManagementLogDataHandler : DataHandler
    {
        private readonly ILogger<ManagementLogDataHandler> logger;

        public ManagementLogDataHandler(ManagementDataHandler dataHandler, ILogger<ManagementLogDataHandler> logger) : base(dataHandler)
        {
            this.logger = logger;
        }

        internal override bool CanHandle(string data)
        {
            return true;
        }

        internal override void Handle(string data)
        {
            logger.LogDebug("Handling management data: " + data);
        }
    }
}
