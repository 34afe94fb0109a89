/*
 * Gates VPN connection on the bandwidth allowance: ConnectAsync is refused while the limit is
 * reached, and a later change to the reached state tears down a live or pending connection. Every
 * other call is forwarded to the wrapped IConnectionService. The constructor subscribes to the
 * bandwidth service's state event and Dispose removes that handler, so the instance must be
 * disposed to stop receiving events.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Vpn;
using NLog;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Connection;

namespace Velbelor.Client.Interface.Services
{
    public sealed class BandwidthLimitConnectionServiceDecorator : IConnectionService, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        readonly IConnectionService decoratedService;
        readonly IBandwidthService bandwidthService;
        readonly IConnectionStateInfo connectionStateInfo;

        public BandwidthLimitConnectionServiceDecorator(
            IConnectionService decoratedService,
            IBandwidthService bandwidthService,
            IConnectionStateInfo connectionStateInfo)
        {
            this.decoratedService = Check.NotNull(decoratedService, nameof(decoratedService));
            this.bandwidthService = Check.NotNull(bandwidthService, nameof(bandwidthService));
            this.connectionStateInfo = Check.NotNull(connectionStateInfo, nameof(connectionStateInfo));

            // Subscribing here means the bandwidth service holds a reference to this decorator
            // until Dispose runs, and an undisposed instance keeps reacting to limit changes.
            this.bandwidthService.BandwidthLimitStateChanged += HandleBandwidthLimitStateChanged;
        }

        private IConnectionService DecoratedService { get => this.decoratedService; }

        private IBandwidthService BandwidthService { get => this.bandwidthService; }

        private IConnectionStateInfo ConnectionStateInfo { get => this.connectionStateInfo; }

        public async Task ConnectAsync(VpnLocation location, Foundation.Common.Reason reason)
        {
            // A blocked connect only logs and returns a completed task, so no exception reaches
            // the caller and the wrapped service is never called.
            if (BandwidthService.BandwidthLimitState == BandwidthLimitState.Reached)
            {
                Logger.Info(CultureInfo.InvariantCulture, @"{0} - (Trace) Can't connect - traffic limit reached.", nameof(BandwidthLimitConnectionServiceDecorator));
                return;
            }
            await DecoratedService.ConnectAsync(location, reason);
        }

        public async Task<bool> DisconnectAsync(Foundation.Common.Reason reason)
        {
            return await DecoratedService.DisconnectAsync(reason);
        }

        public void Dispose()
        {
            this.bandwidthService.BandwidthLimitStateChanged -= HandleBandwidthLimitStateChanged;
        }

        /// <summary>
        /// Being async void, nothing awaits this handler, so the try/catch below is what keeps a
        /// failed disconnect from escaping unobserved.
        /// </summary>
        private async void HandleBandwidthLimitStateChanged(object sender, Foundation.Common.ValueEventArgs<BandwidthLimitState> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, @"{0} - ({1}) BandwidthLimitState changed to {2}", nameof(BandwidthLimitConnectionServiceDecorator), nameof(HandleBandwidthLimitStateChanged), e.Value);

            // Only the change to Reached acts, and only while Connected or Connecting; for
            // example, reaching the limit while already disconnected just logs.
            if (e.Value == BandwidthLimitState.Reached
                && (ConnectionStateInfo.State == ConnectionState.Connected || ConnectionStateInfo.State == ConnectionState.Connecting))
            {
                try
                {
                    Logger.Info(CultureInfo.InvariantCulture, @"{0} - Sending Disconnect", nameof(BandwidthLimitConnectionServiceDecorator));
                    await DisconnectAsync(VpnConnectionReason.AutomaticOther);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, CultureInfo.InvariantCulture, @"{0} - Exception while auto-disconnecting", nameof(BandwidthLimitConnectionServiceDecorator));
                }
            }
        }
    }
}
