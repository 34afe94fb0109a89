/*
 * Supplies a settable on/off flag, the domain names to route, and an event signalling changes.
 */
using System.Collections.Generic;

namespace Foundation.Vpn.Firewall.RouteDomains {
    public interface IRouteDomainsSettings {
        bool RouteDomains { get; set; }
        IEnumerable<string> DomainsToRoute { get; }
        event System.EventHandler DomainsToRouteChanged;
    }
}
