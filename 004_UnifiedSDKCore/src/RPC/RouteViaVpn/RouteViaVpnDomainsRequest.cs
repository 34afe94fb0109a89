/*
 * Carries an optional request to update the domains routed through the VPN, and leaves it out of
 * the JSON when it is null.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.RouteViaVpn
{
  [Serializable]
  public sealed class RouteViaVpnDomainsRequest : IItem
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UpdateRouteViaVpnDomainsRequest UpdateRouteViaVpnDomains { get; set; }

    /// <summary>
    /// Sets the property by name. A value of another type is stored as null, and any other name
    /// throws ArgumentException.
    /// </summary>
    void IItem.Assign(string name, object value)
    {
      if (name == nameof(UpdateRouteViaVpnDomains))
      {
        UpdateRouteViaVpnDomains = value as UpdateRouteViaVpnDomainsRequest;
      }
      else
      {
        throw new ArgumentException("Unknown property name " + name, nameof(name));
      }
    }
  }
}
