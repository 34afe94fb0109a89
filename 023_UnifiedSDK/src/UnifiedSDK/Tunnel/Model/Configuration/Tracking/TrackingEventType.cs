/*
 * Kinds of tracked events: authentication, API requests and API responses.
 */
namespace UnifiedSDK.Tunnel.Model.Configuration.Tracking
{
    public enum TrackingEventType
    {
        Auth,
        ApiRequest,
        ApiResponse
    }
}
