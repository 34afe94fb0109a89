/*
 * Parameter objects for the account calls. Each marks its members with ParamName, the field name
 * the backend receives, and with StringifyIncluded. Each also exposes an internal ResponseMapper
 * typed to the answer it expects. Calls that need only the access token derive from
 * AccessTokenParams and add just a mapper; RemoteConfigParams and FeedbackParams also add their
 * own fields.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Mappers;
using Backend.UserApi.Model.Users;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Parameters
{
    /// <summary>
    /// Sign-in of a device of a carrier with a token of the given method; sent as a form, one field
    /// per ParamName.
    /// </summary>
    public class LoginParams
    {
        [StringifyIncluded]
        [ParamName("carrier_id")]
        public string CarrierId { get; }

        [StringifyIncluded]
        [ParamName("device_id")]
        public string DeviceId { get; }

        /// <summary>
        /// AuthenticationMethod.ToString returns Method, so this value reads as the backend's name,
        /// e.g. firebase.
        /// </summary>
        [StringifyIncluded]
        [ParamName("auth_method")]
        public AuthenticationMethod Method { get; }

        /// <summary>
        /// Token is the only member of LoginParams without StringifyIncluded, while
        /// AccessTokenParams.AccessToken below carries it.
        /// </summary>
        [ParamName("access_token")]
        public string Token { get; }

        /// <summary>
        /// DeviceName and TimeZone are optional and are set after construction through their public
        /// setters; the constructor fills only the four required fields.
        /// </summary>
        [StringifyIncluded]
        [ParamName("device_name")]
        public string DeviceName { get; set; }

        [StringifyIncluded]
        [ParamName("time_zone")]
        public string TimeZone { get; set; }

        /// <summary>
        /// This property is expression-bodied, so each read creates a new mapper. The other static
        /// mappers in this file work the same way.
        /// </summary>
        internal static ResponseMapper<LoginResponse> ResponseMapper => new();

        public LoginParams(string carrierId, string deviceId, AuthenticationMethod method, string token)
        {
            CarrierId = carrierId;
            DeviceId = deviceId;
            Method = method;
            Token = token;
        }

        public override string ToString() => this.AttributesToString();
    }

    /// <summary>
    /// Shared by the calls that need nothing but the access token.
    /// </summary>
    public abstract class AccessTokenParams
    {
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        protected AccessTokenParams(string accessToken) => AccessToken = accessToken;

        public override string ToString() => this.AttributesToString();
    }

    public class LogoutParams : AccessTokenParams
    {
        internal static ResponseMapper<LogoutResponse> ResponseMapper => new();

        public LogoutParams(string accessToken) : base(accessToken) { }
    }

    public class CurrentParams : AccessTokenParams
    {
        internal static ResponseMapper<CurrentResponse> ResponseMapper => new();

        public CurrentParams(string accessToken) : base(accessToken) { }
    }

    public class CountersParams : AccessTokenParams
    {
        internal static ResponseMapper<CountersResponse> ResponseMapper => new();

        public CountersParams(string accessToken) : base(accessToken) { }
    }

    public class RemoteConfigParams : AccessTokenParams
    {
        [StringifyIncluded]
        [ParamName("carrier_id")]
        public string CarrierId { get; }

        internal static ResponseMapper<RemoteConfigResponse> ResponseMapper => new();

        /// <summary>
        /// CarrierId is added to the inherited access_token. RemoteConfigAsync also passes
        /// AccessToken separately to GetAsync.
        /// </summary>
        public RemoteConfigParams(string accessToken, string carrierId) : base(accessToken) => CarrierId = carrierId;
    }

    /// <summary>
    /// A user's message to support; Email is where the answer goes and may be null.
    /// </summary>
    public class FeedbackParams : AccessTokenParams
    {
        [StringifyIncluded]
        [ParamName("message")]
        public string Message { get; }

        [StringifyIncluded]
        [ParamName("email")]
        public string Email { get; }

        internal static ResponseMapper<FeedbackResponse> ResponseMapper => new();

        public FeedbackParams(string accessToken, string message, string email) : base(accessToken)
        {
            Message = message;
            Email = email;
        }
    }
}
