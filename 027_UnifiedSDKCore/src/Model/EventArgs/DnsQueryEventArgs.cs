/*
 * Carries a DomainQueried RPC event to .NET event handlers and exposes the wrapped object
 * unchanged through a read-only property.
 */
using System;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class DnsQueryEventArgs : System.EventArgs
    {
        private readonly DomainQueried _domainQueried;

        public DnsQueryEventArgs(DomainQueried domainQueried)
        {
            _domainQueried = domainQueried;
        }

        public DomainQueried DomainQueried => _domainQueried;
    }
}
