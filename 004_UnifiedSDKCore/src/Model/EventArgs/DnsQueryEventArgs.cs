using UnifiedSDK.Core.RPC.Events;
using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents the arguments for the event which indicates a domain query was performed on the system (if allowed).
    /// </summary>
    public class DnsQueryEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructs the arguments for the event which indicates a domain query was performed on the system.
        /// </summary>
        /// <param name="domainQueried">The domain queried event details.</param>
        public DnsQueryEventArgs(DomainQueried domainQueried)
        {
            // Stored as given with no null check; the property cannot be reassigned after
            // construction.
            this.DomainQueried = domainQueried;
        }

        /// <summary>
        /// The domain queried event details.
        /// </summary>
        public DomainQueried DomainQueried { get; }
    }
}
