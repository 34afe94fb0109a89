/*
 * Defines constant string keys whose values match their own member names.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    public static class ResponseMetadataPropertyKeys
    {
        public const string ApiRequestID = "ApiRequestID";
        public const string Details = "Details";
    }
}
