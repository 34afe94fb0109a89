/*
 * A set of IP addresses that callers mark, test and unmark from any thread, with every access done
 * under a lock on the set itself. Adding an address already present or removing one that is absent
 * leaves the set unchanged.
 */
using System.Collections.Generic;
using System.Net;

namespace UnifiedSDK.Tunnel.DomainBypass
{
    internal class AddressNotificationSet
    {
        private readonly HashSet<IPAddress> _notifications;

        public bool HasNotification(IPAddress address)
        {
            lock (_notifications)
            {
                return _notifications.Contains(address);
            }
        }

        public void AddNotification(IPAddress address)
        {
            lock (_notifications)
            {
                _notifications.Add(address);
            }
        }

        public void RemoveNotification(IPAddress address)
        {
            lock (_notifications)
            {
                _notifications.Remove(address);
            }
        }

        public AddressNotificationSet()
        {
            _notifications = new HashSet<IPAddress>();
        }
    }
}
