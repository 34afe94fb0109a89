/*
 * Lists the processes to route through the VPN. Under XmlSerializer the root element is
 * UpdateRouteViaVpnProcesses, and the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.RouteViaVpn
{
  [Serializable]
  [XmlRoot("UpdateRouteViaVpnProcesses")]
  public class UpdateRouteViaVpnProcessesRequest
  {
    public List<string> Processes { get; set; } = new List<string>();
  }
}
