/*
 * Raises DNS responses through OnDnsResponseRecieved, and reports whether DNS filtering is
 * required, with an event for when that changes.
 */
using System;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IDnsEventsInternal
    {
        event EventHandler IsFilteringRequiredChanged;
        Boolean IsFilteringRequired { get; }
        void OnDnsResponseRecieved(DnsResponse value);
    }
}
