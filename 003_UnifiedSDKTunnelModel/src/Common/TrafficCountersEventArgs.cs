/*
 * Copies the Rx and Tx counters at construction, so later changes to the source are not seen.
 * ToConters rebuilds a new TrafficCounters from the copied values.
 */
using System;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Common
{
    public class TrafficCountersEventArgs : EventArgs
    {
        internal TrafficCountersEventArgs(TrafficCounters counters)
        {
            Rx = counters.Rx;
            Tx = counters.Tx;
        }

        public long Rx { get; }
        public long Tx { get; }
        internal TrafficCounters ToConters() => new TrafficCounters { Rx = Rx, Tx = Tx };
                
    }
}
