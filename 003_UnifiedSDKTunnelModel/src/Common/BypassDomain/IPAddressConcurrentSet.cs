/*
 * Wraps a HashSet of IP addresses so each Contains, Add and Remove runs under a lock on that same
 * set, letting several threads share it; adding a present address or removing an absent one
 * changes nothing.
 */
using System.Collections.Generic;
using System.Net;


namespace UnifiedSDK.Tunnel.Model.Common.BypassDomain
{
    internal class IPAddressConcurrentSet
    {
        private readonly HashSet<IPAddress> addedRouteDestinations = new();
        
        public bool Contains(IPAddress value)
        {
            lock (addedRouteDestinations)
            {
                return addedRouteDestinations.Contains(value);
            }
        }

        public void Add(IPAddress value)
        {
            lock (addedRouteDestinations)
            {
                addedRouteDestinations.Add(value);
            }
            
        }

        public void Remove(IPAddress value)
        {
            lock (addedRouteDestinations)
            {
                addedRouteDestinations.Remove(value);
            }
        }
    }
}
