/*
 * Message types for the account calls: login, logout, current user, remaining traffic and proxy
 * use. Each request is a plain property bag whose XmlRoot gives its XML element the call's name
 * rather than the class name. Each response has a parameterless constructor for serializers and a
 * constructor that builds it from a MethodResponse. Every response except UseProxyResponse derives
 * from BackendResponse, so it also carries backend Metadata.
 */
using System;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("Login")]
    public class LoginRequest
    {
        /// <summary>
        /// Authentication method name, for example "anonymous".
        /// </summary>
        public string Method { get; set; }

        public string Token { get; set; }

        public string TimeZone { get; set; }
    }

    [Serializable]
    public class LoginResponse : BackendResponse
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object while
        /// reading.
        /// </summary>
        public LoginResponse()
        {
        }

        /// <summary>
        /// This goes through BackendResponse's constructor, which does not set Metadata, so
        /// Metadata stays null when the reply is built this way.
        /// </summary>
        public LoginResponse(MethodResponse response) : base(response)
        {
        }

        public string AccessToken { get; set; }

        public int ActivatedDevices { get; set; }

        public int ActiveSessions { get; set; }

        public string CarrierId { get; set; }

        public string CarrierName { get; set; }

        public int DevicesLimit { get; set; }

        public string Name { get; set; }

        public int SessionsLimit { get; set; }

        public long UserId { get; set; }
    }

    [Serializable]
    [XmlRoot("Logout")]
    public class LogoutRequest
    {
        public string AccessToken { get; set; }
    }

    [Serializable]
    public class LogoutResponse : BackendResponse
    {
        public LogoutResponse()
        {
        }

        public LogoutResponse(MethodResponse response) : base(response)
        {
        }
    }

    [Serializable]
    [XmlRoot("GetCurrentUser")]
    public class GetCurrentUserRequest
    {
        public string AccessToken { get; set; }
    }

    [Serializable]
    public class GetCurrentUserResponse : BackendResponse
    {
        public GetCurrentUserResponse()
        {
        }

        public GetCurrentUserResponse(MethodResponse response) : base(response)
        {
        }

        public int ActivatedDevices { get; set; }

        public int ActiveSessions { get; set; }

        public string CarrierId { get; set; }

        public string CarrierName { get; set; }

        public int DevicesLimit { get; set; }

        public string Name { get; set; }

        public int SessionsLimit { get; set; }

        /// <summary>
        /// Apart from Subscriber, these fields match LoginResponse's user fields. This reply has no
        /// AccessToken.
        /// </summary>
        public Subscriber Subscriber { get; set; }

        public long UserId { get; set; }
    }

    [Serializable]
    [XmlRoot("GetRemainingTraffic")]
    public class GetRemainingTrafficRequest
    {
        public string AccessToken { get; set; }
    }

    [Serializable]
    public class GetRemainingTrafficResponse : BackendResponse
    {
        public GetRemainingTrafficResponse()
        {
        }

        public GetRemainingTrafficResponse(MethodResponse response) : base(response)
        {
        }

        /// <summary>
        /// TrafficLimit, TrafficRemaining, TrafficStart and TrafficUsed are long, so values past
        /// the int range do not overflow.
        /// </summary>
        public bool IsUnlimited { get; set; }

        public long TrafficLimit { get; set; }

        public long TrafficRemaining { get; set; }

        public long TrafficStart { get; set; }

        public long TrafficUsed { get; set; }
    }

    [Serializable]
    [XmlRoot("UseProxy")]
    public class UseProxyRequest
    {
        /// <summary>
        /// Unlike the Logout, GetCurrentUser and GetRemainingTraffic requests, this request carries
        /// no AccessToken.
        /// </summary>
        public bool UseProxy { get; set; }
    }

    /// <summary>
    /// Derives from MethodResponse directly, so unlike the other replies in this file it has no
    /// Metadata.
    /// </summary>
    [Serializable]
    public class UseProxyResponse : MethodResponse
    {
        public UseProxyResponse()
        {
        }

        public UseProxyResponse(MethodResponse response) : base(response)
        {
        }
    }
}
