/*
 * Groups the VPN operations, from Initialize and Login through StartVpn, StopVpn and
 * StartVpnSession, into one JSON object. Each property is left out when null, so a serialized
 * request carries only the operations a caller set. The class has no IItem implementation;
 * VpnResponse models the results with a matching property for most of these names.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.Vpn
{
  [Serializable]
  public class VpnRequest
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public InitializeRequest Initialize { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetCurrentUserRequest GetCurrentUser { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public LoginRequest Login { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public LogoutRequest Logout { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetApplicationConfigRequest GetApplicationConfig { get; set; }

    /// <summary>
    /// GetRemoteConfig has no matching property in VpnResponse, and VpnResponse's Assign throws
    /// ArgumentException for that name.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetRemoteConfigRequest GetRemoteConfig { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetLocationsRequest GetLocations { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public StartVpnRequest StartVpn { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public StopVpnRequest StopVpn { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetCredentialsRequest GetCredentials { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetRemainingTrafficRequest GetRemainingTraffic { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UseProxyRequest UseProxy { get; set; }

    /// <summary>
    /// GetConnectionState and GetConnectedServerInfo take EmptyRequest, so setting either to any
    /// non-null instance includes that operation in the JSON.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest GetConnectionState { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest GetConnectedServerInfo { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public StartVpnSessionRequest StartVpnSession { get; set; }
  }
}
