/*
 * Lists the domains to route through the VPN. Under XmlSerializer the root element is
 * UpdateRouteViaVpnDomains, and the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.RouteViaVpn
{
  [Serializable]
  [XmlRoot("UpdateRouteViaVpnDomains")]
  public class UpdateRouteViaVpnDomainsRequest
  {
    public List<string> Domains { get; set; } = new List<string>();
  }
}
