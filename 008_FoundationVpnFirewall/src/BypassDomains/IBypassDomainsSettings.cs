/*
 * Supplies domain names to bypass and an event signalling changes to them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Foundation.Vpn.Firewall.BypassDomains {
    public interface IBypassDomainsSettings {
        /// <summary>
        /// Never null, and holds no null entries.
        /// </summary>
        [NotNull, ItemNotNull]
        IEnumerable<string> DomainsToBypass { get; }
        event System.EventHandler DomainsToBypassChanged;
    }
}
