// Written for the callers in 014 (no file held it): the screen views go to the client's log (no
// analytics endpoint is in any file).
using NLog;

namespace Vpn.Client.Services.Analytics
{
    public sealed class AnalyticsService : IAnalyticsService
    {
        private static readonly ILogger Logger = LogManager.GetLogger("Analytics");

        public void ScreenView(string screenName) => Logger.Info("Screen view {0}", screenName);
    }
}
