/*
 * Holds two long counters, Rx and Tx, as a value type compared field by field, so two instances
 * are equal only when both counters match; ToString renders them as Rx/Tx.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common
{
    internal struct TrafficCounters : IEquatable<TrafficCounters>
    {
        internal long Rx { get; set; }
        internal long Tx { get; set; }

        public static bool operator ==(TrafficCounters left, TrafficCounters right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TrafficCounters left, TrafficCounters right)
        {
            return !left.Equals(right);
        }

        public bool Equals(TrafficCounters other)
        {
            return Rx == other.Rx && Tx == other.Tx;
        }

        public override bool Equals(object obj)
        {
            return obj is TrafficCounters counters && Equals(counters);
        }

        public override int GetHashCode()
        {
            // Multiplying Rx by 397 before the XOR keeps swapped pairs apart: Rx=1, Tx=2 hashes to
            // 397^2=399, while Rx=2, Tx=1 hashes to 794^1=795.
            return (Rx.GetHashCode() * 397) ^ Tx.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Rx}/{Tx}";
        }
    }
}
