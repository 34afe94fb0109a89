// Written for the callers in 014 (no file held it).
using System;
using Foundation.Common;

namespace Vpn.Client.Services.Bandwidth
{
    public interface IBandwidthService
    {
        BandwidthLimitState BandwidthLimitState { get; }

        event EventHandler<ValueEventArgs<BandwidthLimitState>> BandwidthLimitStateChanged;
    }
}
