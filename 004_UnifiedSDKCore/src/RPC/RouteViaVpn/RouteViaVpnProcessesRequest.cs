/*
 * Carries an optional request to update the processes routed through the VPN, and leaves it out of
 * the JSON when it is null.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.RouteViaVpn
{
  [Serializable]
  public sealed class RouteViaVpnProcessesRequest : IItem
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UpdateRouteViaVpnProcessesRequest UpdateRouteViaVpnProcesses { get; set; }

    /// <summary>
    /// Sets the property by name. A value of the wrong type is stored as null, and any name other
    /// than UpdateRouteViaVpnProcesses throws ArgumentException.
    /// </summary>
    void IItem.Assign(string name, object value)
    {
      if (name == nameof(UpdateRouteViaVpnProcesses))
      {
        UpdateRouteViaVpnProcesses = value as UpdateRouteViaVpnProcessesRequest;
      }
      else
      {
        throw new ArgumentException("Unknown property name " + name, nameof(name));
      }
    }
  }
}
