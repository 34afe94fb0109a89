/*
 * Collects the typed results of VPN operations, with one property for each operation named in
 * VpnRequest except GetRemoteConfig. Each IItem.Assign call sets one property by name and replaces
 * any earlier value. Properties never assigned stay null and are left out of the JSON. Unlike
 * ThrottlingResponse, no property here accumulates results.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.Vpn
{
  [Serializable]
  public sealed class VpnResponse : IItem
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public InitializeResponse Initialize { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetCurrentUserResponse GetCurrentUser { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public LoginResponse Login { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public LogoutResponse Logout { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetApplicationConfigResponse GetApplicationConfig { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetLocationsResponse GetLocations { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public StartVpnResponse StartVpn { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public StopVpnResponse StopVpn { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UseProxyResponse UseProxy { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetCredentialsResponse GetCredentials { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetRemainingTrafficResponse GetRemainingTraffic { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetConnectionStateResponse GetConnectionState { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetConnectedServerInfoResponse GetConnectedServerInfo { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public StartVpnSessionResponse StartVpnSession { get; set; }

    void IItem.Assign(string name, object value)
    {
      // Every case compares the name with nameof of its target property and converts with as. A
      // value of the wrong response type is therefore stored as null instead of raising an error,
      // and renaming a property changes the accepted name.
      switch (name)
      {
        // Example: Assign("Initialize", x) stores x when x is an InitializeResponse, and stores
        // null when x is a plain string.
        case nameof(Initialize):
          Initialize = value as InitializeResponse;
          break;
        case nameof(GetCurrentUser):
          GetCurrentUser = value as GetCurrentUserResponse;
          break;
        case nameof(Login):
          Login = value as LoginResponse;
          break;
        case nameof(Logout):
          Logout = value as LogoutResponse;
          break;
        case nameof(GetApplicationConfig):
          GetApplicationConfig = value as GetApplicationConfigResponse;
          break;
        case nameof(GetLocations):
          GetLocations = value as GetLocationsResponse;
          break;
        case nameof(StartVpn):
          StartVpn = value as StartVpnResponse;
          break;
        case nameof(StopVpn):
          StopVpn = value as StopVpnResponse;
          break;
        case nameof(GetCredentials):
          GetCredentials = value as GetCredentialsResponse;
          break;
        case nameof(GetRemainingTraffic):
          GetRemainingTraffic = value as GetRemainingTrafficResponse;
          break;
        case nameof(UseProxy):
          UseProxy = value as UseProxyResponse;
          break;
        // GetConnectionState and GetConnectedServerInfo are requested with EmptyRequest in
        // VpnRequest but have typed results here.
        case nameof(GetConnectionState):
          GetConnectionState = value as GetConnectionStateResponse;
          break;
        case nameof(GetConnectedServerInfo):
          GetConnectedServerInfo = value as GetConnectedServerInfoResponse;
          break;
        case nameof(StartVpnSession):
          StartVpnSession = value as StartVpnSessionResponse;
          break;
        // Names without a case, such as GetRemoteConfig or null, throw ArgumentException with the
        // name in the message.
        default:
          throw new ArgumentException("Unknown property name " + name, nameof(name));
      }
    }
  }
}
