/*
 * Tracks one IP address with the domain names and filtering rules tied to it and the time it was
 * last updated.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.DomainBypass
{
    internal class ResolvedAddress
    {
        private readonly IPAddress _address;
        private readonly HashSet<string> _domains;
        private readonly HashSet<FilteringRule> _filters;

        internal ResolvedAddress(IPAddress address)
        {
            _domains = new HashSet<string>();
            _filters = new HashSet<FilteringRule>();
            _address = address;
        }

        internal IPAddress Address => _address;

        internal HashSet<string> Domains => _domains;

        internal HashSet<FilteringRule> Filters => _filters;

        internal DateTime Updated { get; set; }

        /// <summary>
        /// An entry expires once more than ten minutes pass since Updated. If Updated is never set,
        /// it stays at DateTime.MinValue and the entry counts as expired at once.
        /// </summary>
        internal bool IsExpired => (DateTime.UtcNow - Updated).TotalMinutes > 10.0;
    }
}
