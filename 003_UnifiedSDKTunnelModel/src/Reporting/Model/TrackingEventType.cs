/*
 * Kinds of tracked events, covering authentication, API traffic, and connection start and end.
 */
namespace UnifiedSDK.Tunnel.Model.Reporting.Model
{
    public enum TrackingEventType
    {
        Auth,
        ApiRequest,
        ApiResponse,
        ConnectionStart,
        ConnectionStartDetailed,
        ConnectionEnd,
        ConnectionEndDetailed
    }
}
