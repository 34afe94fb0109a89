using System.Collections.Generic;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling
{
    /// <summary>
    /// Represents a thread-safe collection of unique IP addresses.
    /// This class provides synchronized access to a <see cref="HashSet{T}"/> of IP addresses,
    /// ensuring thread safety during concurrent operations.
    /// </summary>
    internal sealed class IPAddressConcurrentSet
    {
        /// <summary>
        /// A private, thread-safe collection of IP addresses.
        /// </summary>
        private readonly HashSet<IPAddress> addedRouteDestinations = [];

        /// <summary>
        /// Determines whether a specified IP address exists within the collection in a thread-safe manner.
        /// </summary>
        /// <param name="value">The IP address to locate in the collection.</param>
        /// <returns>True if the IP address exists; otherwise, false.</returns>
        public bool Contains(IPAddress value)
        {
            // The set itself is the lock object, and it never leaves this class, so no outside
            // code can take the same lock. The result can be stale once the lock is released, so
            // Contains followed by Add is not atomic.
            lock (addedRouteDestinations)
            {
                return addedRouteDestinations.Contains(value);
            }
        }

        /// <summary>
        /// Adds an IP address to the collection in a thread-safe manner.
        /// </summary>
        /// <param name="value">The IP address to add to the collection.</param>
        public void Add(IPAddress value)
        {
            lock (addedRouteDestinations)
            {
                // Adding an address already present changes nothing.
                _ = addedRouteDestinations.Add(value);
            }
        }

        /// <summary>
        /// Removes an IP address from the collection in a thread-safe manner.
        /// </summary>
        /// <param name="value">The IP address to remove from the collection.</param>
        public void Remove(IPAddress value)
        {
            lock (addedRouteDestinations)
            {
                // Removing an address that is absent changes nothing.
                _ = addedRouteDestinations.Remove(value);
            }
        }
    }
}
