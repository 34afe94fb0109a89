/*
 * Event arguments carrying the running count of blocked domains. The property reads the wrapped
 * RPC event each time it is accessed.
 */
using System;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class HydraFireshieldDomainBlockedEventArgs : System.EventArgs
    {
        private readonly HydraFireshieldDomainBlocked _domainBlocked;

        public HydraFireshieldDomainBlockedEventArgs(HydraFireshieldDomainBlocked hydraFireshieldDomainBlocked)
        {
            _domainBlocked = hydraFireshieldDomainBlocked;
        }

        public long DomainBlockedCount => _domainBlocked.DomainBlockedCount;
    }
}
