// Written for the callers in 014 (no file held it): today's traffic and the daily limit, in bytes.
using System;
using Foundation.Common;

namespace Vpn.Client.Services.Bandwidth
{
    public interface IDailyBandwidthService
    {
        long Consumed { get; }

        event EventHandler<ValueEventArgs<long>> ConsumedChanged;

        long TrafficLimit { get; }

        event EventHandler<ValueEventArgs<long>> TrafficLimitChanged;
    }
}
