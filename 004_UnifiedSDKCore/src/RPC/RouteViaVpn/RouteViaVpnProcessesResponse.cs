/*
 * Holds the MethodResponse returned for a process-list update; when it is null, it is left out of
 * the JSON.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.RouteViaVpn
{
  [Serializable]
  public sealed class RouteViaVpnProcessesResponse : IItem
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse UpdateRouteViaVpnProcesses { get; set; }

    /// <summary>
    /// Assigns by property name. A value that is not a MethodResponse is stored as null, and any
    /// other name throws.
    /// </summary>
    void IItem.Assign(string name, object value)
    {
      if (name == nameof(UpdateRouteViaVpnProcesses))
      {
        UpdateRouteViaVpnProcesses = value as MethodResponse;
      }
      else
      {
        throw new ArgumentException("Unknown property name " + name, nameof(name));
      }
    }
  }
}
