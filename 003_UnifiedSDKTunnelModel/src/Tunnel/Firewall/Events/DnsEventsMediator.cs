/*
 * Passes DNS responses on to subscribers and reports through IsFilteringRequired whether any
 * subscriber exists. The custom add and remove accessors change the handler delegate and a
 * subscription count under one lock. They raise IsFilteringRequiredChanged only when the count
 * crosses zero. OnDnsResponseRecieved copies the delegate under the lock and invokes it after
 * releasing the lock, so DNS handlers run without holding it.
 */
using System;

using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal sealed class DnsEventsMediator : IDnsEvents, IDnsEventsInternal
    {
        #region IDnsEvents

        public event EventHandler IsFilteringRequiredChanged;

        /// <summary>
        /// IsFilteringRequiredChanged is raised while subscriptionCountLock is held. Monitor is
        /// reentrant on the same thread, so this works, but other threads that subscribe,
        /// unsubscribe or read IsFilteringRequired wait until that handler returns. Example: moving
        /// from 0 to 1 subscriber flips the value from false to true and raises the event; moving
        /// from 1 to 2 raises nothing.
        /// </summary>
        public event ValueEventHandler<DnsResponse> ResponseReceived
        {
            add
            {
                lock (subscriptionCountLock)
                {
                    var existingValue = IsFilteringRequired;
                    dnsResponseReceivedhandlers += value;
                    subscriptionCount++;
                    if (existingValue != IsFilteringRequired)
                    {
                        OnIsFilteringRequiredChanged();
                    }
                }
            }

            remove
            {
                lock (subscriptionCountLock)
                {
                    var existingValue = IsFilteringRequired;
                    dnsResponseReceivedhandlers -= value;
                    // Example: a count going from 1 to 0 turns IsFilteringRequired from true to
                    // false and raises the change event.
                    subscriptionCount--;
                    if (existingValue != IsFilteringRequired)
                    {
                        OnIsFilteringRequiredChanged();
                    }
                }
            }
        }

        /// <summary>
        /// True exactly while subscriptionCount is above zero. The same lock is taken so the value
        /// matches the count that add and remove see.
        /// </summary>
        public bool IsFilteringRequired
        {
            get
            {
                lock (subscriptionCountLock)
                {
                    return subscriptionCount > 0;
                }
            }
        }

        #endregion

        #region Methods

        public void OnDnsResponseRecieved(DnsResponse value)
        {
            ValueEventHandler<DnsResponse> handlers;
            lock (subscriptionCountLock)
            {
                // Delegates are immutable, so the copy stays valid after the lock is released,
                // even if subscribers change meanwhile.
                handlers = dnsResponseReceivedhandlers;
            }
            handlers?.Emit(this, value);

        }

        private void OnIsFilteringRequiredChanged()
        {
            IsFilteringRequiredChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Members

        private readonly object subscriptionCountLock = new();
        private ValueEventHandler<DnsResponse> dnsResponseReceivedhandlers;
        /// <summary>
        /// Changed only inside the add and remove accessors, under subscriptionCountLock.
        /// </summary>
        private int subscriptionCount;

        #endregion
    }
}
