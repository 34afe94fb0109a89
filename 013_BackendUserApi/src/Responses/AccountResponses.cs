/*
 * Data contracts for the answers of the account calls, all derived from BaseBackendResponse. Each
 * DataMember name is the JSON key, and members can be set only inside this assembly. LoginResponse
 * and CurrentResponse share the user fields of UserInfoResponse, while LogoutResponse and
 * PurchaseResponse add nothing to the base.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Model.Users;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// The user fields that login and current-user answers share.
    /// </summary>
    [DataContract]
    public abstract class UserInfoResponse : BaseBackendResponse
    {
        /// <summary>
        /// UserInfoResponse is abstract, so only its subclasses can be instantiated: LoginResponse
        /// adds access_token and CurrentResponse adds subscriber.
        /// </summary>
        [DataMember(Name = "user_id")]
        public long UserId { get; internal set; }

        [DataMember(Name = "name")]
        public string Name { get; internal set; }

        [DataMember(Name = "carrier_id")]
        public string CarrierId { get; internal set; }

        [DataMember(Name = "carrier_name")]
        public string CarrierName { get; internal set; }

        [DataMember(Name = "devices_limit")]
        public int DevicesLimit { get; internal set; }

        [DataMember(Name = "sessions_limit")]
        public int SessionsLimit { get; internal set; }

        [DataMember(Name = "activated_devices")]
        public int ActivatedDevices { get; internal set; }

        [DataMember(Name = "active_sessions")]
        public int ActiveSessions { get; internal set; }
    }

    [DataContract]
    public class LoginResponse : UserInfoResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; internal set; }
    }

    [DataContract]
    public class CurrentResponse : UserInfoResponse
    {
        /// <summary>
        /// The nested Subscriber repeats several flat fields above under its own keys, such as
        /// carrier_id and activated_devices, so the two copies are read independently.
        /// </summary>
        [DataMember(Name = "subscriber")]
        public Subscriber Subscriber { get; internal set; }
    }

    [DataContract]
    public class LogoutResponse : BaseBackendResponse
    {
    }

    /// <summary>
    /// Answer of the token refresh: a new access token for the verified account.
    /// </summary>
    [DataContract]
    public class VerifyResponse : BaseBackendResponse
    {
        /// <summary>
        /// This access_token arrives under the same key as LoginResponse.AccessToken, but
        /// VerifyResponse derives directly from BaseBackendResponse and carries no user fields.
        /// </summary>
        [DataMember(Name = "access_token")]
        public string AccessToken { get; internal set; }
    }

    [DataContract]
    public class CountersResponse : BaseBackendResponse
    {
        [DataMember(Name = "activated_devices")]
        public int ActivatedDevices { get; internal set; }

        [DataMember(Name = "active_sessions")]
        public int ActiveSessions { get; internal set; }
    }

    /// <summary>
    /// Traffic figures in bytes; TrafficStart is a Unix time in milliseconds.
    /// </summary>
    [DataContract]
    public class RemainingTrafficResponse : BaseBackendResponse
    {
        [DataMember(Name = "is_unlimited")]
        public bool IsUnlimited { get; internal set; }

        /// <summary>
        /// Kept as long because a millisecond count passes the int limit of 2,147,483,647 after
        /// about 24.8 days.
        /// </summary>
        [DataMember(Name = "traffic_start")]
        public long TrafficStart { get; internal set; }

        [DataMember(Name = "traffic_limit")]
        public long TrafficLimit { get; internal set; }

        [DataMember(Name = "traffic_used")]
        public long TrafficUsed { get; internal set; }

        /// <summary>
        /// Taken as sent; nothing here derives it from TrafficLimit and TrafficUsed.
        /// </summary>
        [DataMember(Name = "traffic_remaining")]
        public long TrafficRemaining { get; internal set; }
    }

    [DataContract]
    public class PurchaseResponse : BaseBackendResponse
    {
    }
}
