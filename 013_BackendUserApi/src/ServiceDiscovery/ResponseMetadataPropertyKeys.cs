#if NET40 || NET45 || NETSTANDARD20
#else
#nullable enable
#endif


namespace Backend.UserApi.ServiceDiscovery
{
    internal static class ResponseMetadataPropertyKeys
    {
        public const string ApiRequestID = nameof(ApiRequestID);
        public const string Details = nameof(Details);
    }
}
