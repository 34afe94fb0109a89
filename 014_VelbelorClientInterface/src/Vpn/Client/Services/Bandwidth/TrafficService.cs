// Written for the callers in 014 (no file held it): the daily traffic and its limit from the backend
// (SDK GetRemainingTraffic, read at start and after each connection) plus the traffic of the
// running connection (SDK TrafficChanged); the limit state follows the share used: 50, 80 and 100
// percent (Fifty, Eighty, Reached), below that OptIn; an unlimited account is UpgradeBonusEnabled.
using System;
using System.Threading.Tasks;
using Foundation.Common;
using NLog;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.Bandwidth
{
    public sealed class TrafficService : IBandwidthService, IDailyBandwidthService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly VpnSession session;
        /// <summary>
        /// Holds today's bytes as the backend reported them at the last read. The running
        /// connection's counters are added on top of this figure.
        /// </summary>
        private long usedBeforeConnection;
        private long consumed;
        private long trafficLimit;
        private bool unlimited;
        /// <summary>
        /// Starts at OptIn, the enum's first value, so a first computed OptIn raises no event.
        /// </summary>
        private BandwidthLimitState state;

        public TrafficService(VpnSession session, IConnectionStateInfo connectionStateInfo)
        {
            this.session = session;
            // The daily total is the backend figure plus the bytes received and sent on this
            // connection. For example, 300 used plus Rx 100 plus Tx 50 gives 450.
            session.Sdk.TrafficChanged += (sender, e) => SetConsumed(usedBeforeConnection + e.Rx + e.Tx);
            connectionStateInfo.StateChanged += (sender, e) =>
            {
                if (e.Value == ConnectionState.Disconnected)
                {
                    // After a disconnect the backend total is read again, so the next connection
                    // adds to a fresh figure. The task is not awaited; its errors are caught and
                    // logged inside.
                    _ = ReadTrafficAsync();
                }
            };
            // The first read runs on the thread pool, so the constructor returns before the
            // backend answers. Until then Consumed and TrafficLimit are 0.
            Task.Run(ReadTrafficAsync);
        }

        public event EventHandler<ValueEventArgs<BandwidthLimitState>> BandwidthLimitStateChanged;

        public event EventHandler<ValueEventArgs<long>> ConsumedChanged;

        public event EventHandler<ValueEventArgs<long>> TrafficLimitChanged;

        public BandwidthLimitState BandwidthLimitState => state;

        public long Consumed => consumed;

        public long TrafficLimit => trafficLimit;

        private async Task ReadTrafficAsync()
        {
            try
            {
                var token = await session.GetAccessTokenAsync().ConfigureAwait(false);
                var traffic = await session.CallAsync(() => session.Sdk.GetRemainingTrafficAsync(token)).ConfigureAwait(false);
                // The unlimited flag and the limit are stored before SetConsumed, so the state is
                // computed from the new values.
                unlimited = traffic.IsUnlimited;
                usedBeforeConnection = traffic.TrafficUsed;

                if (trafficLimit != traffic.TrafficLimit)
                {
                    trafficLimit = traffic.TrafficLimit;
                    TrafficLimitChanged?.Invoke(this, new ValueEventArgs<long>(trafficLimit));
                }

                SetConsumed(traffic.TrafficUsed);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot read the remaining traffic.");
            }
        }

        private void SetConsumed(long value)
        {
            if (consumed != value)
            {
                consumed = value;
                ConsumedChanged?.Invoke(this, new ValueEventArgs<long>(value));
            }

            // The state is recomputed even when consumed is unchanged, because the limit or the
            // unlimited flag may have changed. With a limit of 1000: 1000 gives Reached, 850 gives
            // Eighty (8500 >= 8000), 500 gives Fifty (1000 >= 1000), and 499 gives OptIn.
            var newState = unlimited ? BandwidthLimitState.UpgradeBonusEnabled
                : trafficLimit <= 0 ? BandwidthLimitState.OptIn
                : value >= trafficLimit ? BandwidthLimitState.Reached
                : value * 10 >= trafficLimit * 8 ? BandwidthLimitState.Eighty
                : value * 2 >= trafficLimit ? BandwidthLimitState.Fifty
                : BandwidthLimitState.OptIn;

            if (newState != state)
            {
                state = newState;
                BandwidthLimitStateChanged?.Invoke(this, new ValueEventArgs<BandwidthLimitState>(newState));
            }
        }
    }
}
