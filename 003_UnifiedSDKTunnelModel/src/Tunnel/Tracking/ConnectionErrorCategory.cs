/*
 * Integer codes that classify how a tracked connection attempt ended, with zero for success and
 * one through seven for the other outcomes.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    internal static class ConnectionErrorCategory
    {
        internal const int Success = 0;
        internal const int InternalError = 1;
        internal const int ConnectionError = 2;
        internal const int ConnectionStuck = 3;
        internal const int NoNetworkError = 4;
        internal const int Failed = 5;
        internal const int Canceled = 6;
        internal const int AppLevelError = 7;
        /// <summary>
        /// Default aliases Success, so both equal 0.
        /// </summary>
        internal const int Default = Success;
    }
}
