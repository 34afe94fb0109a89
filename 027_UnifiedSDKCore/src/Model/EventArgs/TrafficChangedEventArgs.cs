/*
 * Event arguments for a traffic update. They expose the timestamp and the Rx and Tx counters, read
 * through from the wrapped RPC event on each access.
 */
using System;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class TrafficChangedEventArgs : System.EventArgs
    {
        private readonly TrafficChanged _trafficChanged;

        public TrafficChangedEventArgs(TrafficChanged traffic)
        {
            _trafficChanged = traffic;
        }

        public DateTime TimeStamp => _trafficChanged.TimeStamp;

        public long Rx => _trafficChanged.Rx;

        public long Tx => _trafficChanged.Tx;
    }
}
