/*
 * Records one domain, a regex pattern built from it once at construction, and a map from IP
 * address to the ResolvedAddress kept for that domain.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnifiedSDK.Tunnel.Helpers;
using UnifiedSDK.Tunnel.Resources;

namespace UnifiedSDK.Tunnel.DomainBypass
{
    internal class DomainEntry
    {
        private readonly string _domain;
        private readonly string _regexPattern;
        private readonly Dictionary<IPAddress, ResolvedAddress> _ipAddresses;

        public DomainEntry(string domain)
        {
            _ipAddresses = new Dictionary<IPAddress, ResolvedAddress>();
            _domain = domain;
            // This reads Domain, so _domain must already be set. The first replacement's output
            // string is the third replacement's search string, so text inserted in step one is
            // rewritten again in step three, and the order of the steps matters.
            _regexPattern = StringTable.Get(20874) + StringHelper.Replace(StringHelper.Replace(StringHelper.Replace(Domain, StringTable.Get(20880), StringTable.Get(16490), StringComparison.Ordinal), StringTable.Get(12520), StringTable.Get(20888), StringComparison.Ordinal), StringTable.Get(16490), StringTable.Get(20896), StringComparison.Ordinal) + StringTable.Get(20930);
        }

        public string Domain => _domain;

        public string RegexPattern => _regexPattern;

        public Dictionary<IPAddress, ResolvedAddress> IpAddresses => _ipAddresses;
    }
}
