/*
 * Lower snake case strings naming the tracked events. Each constant pairs with the
 * TrackingEventType member of the same name, and both hold the same seven entries.
 */
namespace UnifiedSDK.Tunnel.Model.Reporting.Model
{
    internal static class TrackingEventKeys
    {
        public const string Auth = "auth";
        public const string ApiRequest = "api_request";
        public const string ApiResponse = "api_response";
        public const string ConnectionStart = "connection_start";
        public const string ConnectionStartDetailed = "connection_start_detailed";
        public const string ConnectionEnd = "connection_end";
        public const string ConnectionEndDetailed = "connection_end_detailed";
    }
}
