namespace Backend.UserApi.Model.Enums
{
    /// <summary>
    /// Result codes of the backend API. The names are those of UnifiedSDK.Core's ResponseResult,
    /// because the tunnel maps one to the other by name; the wire form is upper case with
    /// underscores, e.g. "NOT_AUTHORIZED" for NotAuthorized.
    /// </summary>
    /// <remarks>
    /// Every member up to AlreadyChanged is an accepted result (see BaseBackendResponse.RequestSucceeded).
    /// </remarks>
    public enum ResponseResult
    {
        Ok,
        AlreadyChanged,
        NotAuthorized,
        DevicesExceed,
        NotResponding,
        Error,
        NotFound,
        Invalid,
        Forbidden,
        ServerUnavailable,
        SessionsExceed,
        TrafficExceed,
        UnAuthorized,
        InternalServerError,
        Unlimited,
        InvalidPurchase,
        UserSuspended,
        BadRequest,
        OauthError,
        InvalidResponse,
        Timeout,
        ConnectionTimeout,
        RequestTimeout,
        TransportError,
        NoInternetConnection,
        TransportNotAuthorized,
        InvalidUri,
        ServiceNotInitialized,
        RequestLimitExceed,
        CarrierDisabled,
        AuthFailed,
        InvalidDeviceId,
        FeatureNotFound,
        UnsupportedVersion,
        SessionTrafficExceed,
        SessionNotFound,
        ServerNotAnswering,
        TooManyRequests
    }
}
