using System.Linq;

namespace UnifiedSDK.Core.Model.Enums
{
    /// <summary>
    /// Results that might be returned from the API.
    /// </summary>
    public enum ResponseResult
    {
        /// <summary>
        /// Zero means no result was set; Ok starts at one.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Successfully executed
        /// </summary>
        Ok,
        /// <summary>
        /// The user is not authorized or the session token has expired.
        /// </summary>
        NotAuthorized,
        /// <summary>
        /// The specified number of devices has been exceeded.
        /// </summary>
        DevicesExceed,
        /// <summary>
        /// Cannot connect to the API server.
        /// </summary>
        NotResponding,
        /// <summary>
        /// An error has occurred.
        /// </summary>
        Error,
        /// <summary>
        /// Routing not found or resource not found.
        /// </summary>
        NotFound,
        /// <summary>
        /// Invalid input parameters.
        /// </summary>
        Invalid,
        /// <summary>
        /// Access to the resource is forbidden or requires additional authorization.
        /// </summary>
        Forbidden,
        /// <summary>
        /// No server is available at the moment.
        /// </summary>
        ServerUnavailable,
        /// <summary>
        /// Session limit exceeded.
        /// </summary>
        SessionsExceed,
        /// <summary>
        /// Traffic limit has been exceeded.
        /// </summary>
        TrafficExceed,
        /// <summary>
        /// These values are implicitly numbered by position, so inserting or reordering members
        /// shifts every later code.
        /// </summary>
        UnAuthorized,
        InternalServerError,
        /// <summary>
        /// Unlimited.
        /// </summary>
        Unlimited,
        /// <summary>
        /// The purchase is invalid.
        /// </summary>
        InvalidPurchase,
        /// <summary>
        /// User account suspended.
        /// </summary>
        UserSuspended,
        /// <summary>
        /// Bad request.
        /// </summary>
        BadRequest,
        /// <summary>
        /// Members without summaries still carry numeric values that callers may persist or send
        /// over RPC, so keep their order fixed.
        /// </summary>
        OauthError,
        InvalidResponse,
        /// <summary>
        /// Timeout occurred while processing the request.
        /// </summary>
        Timeout,
        /// <summary>
        /// Timeout, ConnectionTimeout and RequestTimeout are separate codes, and a check for one
        /// does not match the others.
        /// </summary>
        ConnectionTimeout,
        RequestTimeout,
        /// <summary>
        /// Unknown connection error.
        /// </summary>
        TransportError,
        /// <summary>
        /// NoInternetConnection here is a different type and value from
        /// OperationalError.NoInternetConnection.
        /// </summary>
        NoInternetConnection,
        TransportNotAuthorized,
        InvalidUri,
        ServiceNotInitialized,
        RequestLimitExceed,
        /// <summary>
        /// Service provider is disabled.
        /// </summary>
        CarrierDisabled,
        /// <summary>
        /// Authentication Failed.
        /// </summary>
        AuthFailed,
        /// <summary>
        ///  A device with the same deviceid already exists and/or the deviceid/mac/device-family combination is not allowed.
        /// </summary>
        InvalidDeviceId,
        /// <summary>
        /// Could not find the required feature.
        /// </summary>
        FeatureNotFound,
        UnsupportedVersion,
        SessionTrafficExceed,
        SessionNotFound,
        ServerNotAnswering,
        /// <summary>
        /// Last member, so new codes should be appended after it to keep existing values stable.
        /// </summary>
        TooManyRequests,
        /// <summary>
        /// The service cannot carry out the call (for example an unsupported protocol).
        /// </summary>
        NotSupported,
        /// <summary>
        /// A start was refused because the VPN is connecting or connected.
        /// </summary>
        VPNInProcessOrAlreadyConnected,
        /// <summary>
        /// The service's procedure returned no result.
        /// </summary>
        IsNull
    }
}
