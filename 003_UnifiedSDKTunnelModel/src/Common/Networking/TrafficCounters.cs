/*
 * A mutable value pair of long counters, Rx and Tx, whose equality, hashing and "Rx/Tx" text all
 * use both fields.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    struct TrafficCounters : IEquatable<TrafficCounters>
    {
        internal long Rx { get; set; }

        internal long Tx { get; set; }

        public static bool operator ==( TrafficCounters left, TrafficCounters right )
        {
            return left.Equals( right );
        }

        public static bool operator !=( TrafficCounters left, TrafficCounters right )
        {
            return !left.Equals( right );
        }

        public bool Equals( TrafficCounters other )
        {
            return Rx == other.Rx && Tx == other.Tx;
        }

        public override bool Equals( object? obj )
        {
            return obj is TrafficCounters rtd && Equals(rtd);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so swapped values hash differently. Rx 1 and
            // Tx 2 give 397 ^ 2 = 399, while Rx 2 and Tx 1 give 794 ^ 1 = 795.
            return Rx.GetHashCode() * 397 ^ Tx.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Rx}/{Tx}";
        }
    }
}
