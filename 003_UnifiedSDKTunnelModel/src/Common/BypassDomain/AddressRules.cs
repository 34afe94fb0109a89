/*
 * Holds, for one IP address, the domains and filtering rules tied to it and its last refresh time;
 * the record counts as expired ten minutes after Updated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;


namespace UnifiedSDK.Tunnel.Model.Common.BypassDomain
{
    internal class AddressRules
    {
        internal AddressRules(IPAddress address)
        {
            Address = address;
        }
        
        internal IPAddress Address { get; }
        internal DateTime Updated { get; set; }
        internal HashSet<string> Domains { get; } = new();
        internal HashSet<UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules.FilteringRule> Filters { get; } = new();
        /// <summary>
        /// Compares against UtcNow, so Updated must be set in UTC; an unset Updated (MinValue) is
        /// expired at once.
        /// </summary>
        internal bool IsExpired => (DateTime.UtcNow - Updated).TotalMinutes > 10;
    }
}
