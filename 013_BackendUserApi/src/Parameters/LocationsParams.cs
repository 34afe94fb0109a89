/*
 * Parameter objects for the location list and for VPN credentials. Both are keyed by an access
 * token and a ProtocolType, which is sent under the field name type.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Mappers;
using Backend.UserApi.Misc;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Parameters
{
    /// <summary>
    /// The locations that serve a protocol, for the given SDK and app versions.
    /// </summary>
    public class LocationsParams
    {
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        [StringifyIncluded]
        [ParamName("type")]
        public ProtocolType Protocol { get; }

        [StringifyIncluded]
        [ParamName("sdk_version")]
        public string SdkVersion { get; }

        [StringifyIncluded]
        [ParamName("app_version")]
        public string AppVersion { get; }

        /// <summary>
        /// Unlike the static mappers elsewhere, this is an instance property initialized once per
        /// LocationsParams, so every read on one object returns the same mapper.
        /// </summary>
        internal ResponseMapper<LocationsResponse> ResponseMapper { get; } = new();

        /// <summary>
        /// libVer and appVer become SdkVersion and AppVersion and are sent as sdk_version and
        /// app_version. No argument is checked, so a null value is stored as given.
        /// </summary>
        public LocationsParams(string accessToken, ProtocolType protocol, string libVer, string appVer)
        {
            AccessToken = accessToken;
            Protocol = protocol;
            SdkVersion = libVer;
            AppVersion = appVer;
        }

        public override string ToString() => this.AttributesToString();
    }

    /// <summary>
    /// The account's VPN user name and password for a protocol.
    /// </summary>
    public class CredentialsParams
    {
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        [StringifyIncluded]
        [ParamName("type")]
        public ProtocolType Type { get; }

        /// <summary>
        /// Answers map to CredentialsResponse, the base class that ProvideResponse extends with
        /// servers and certificates.
        /// </summary>
        internal static ResponseMapper<CredentialsResponse> ResponseMapper => new();

        public CredentialsParams(string accessToken, ProtocolType type)
        {
            AccessToken = accessToken;
            Type = type;
        }

        public override string ToString() => this.AttributesToString();
    }
}
