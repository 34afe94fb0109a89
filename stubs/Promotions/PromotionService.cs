// Stand-in for the promotions (ads) server of the Velbelor client (014), which is in no file: it
// offers no promotion, so there is no banner and no full-screen promotion is requested. Compiled into
// Velbelor.Client.Interface.
using System;
using Foundation.Common;
using NLog;

namespace Vpn.Client.Services.Promotion
{
    public sealed class PromotionService : IPromotionService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        // No promotion is ever offered.
#pragma warning disable CS0067
        public event EventHandler<ValueEventArgs<Promotion>> BannerPromotionChanged;

        public event EventHandler<ValueEventArgs<PromotionRequestedEventArgs>> FullPromotionRequested;
#pragma warning restore CS0067

        public Promotion VisibleBanner => null;

        public void Initialize() => Logger.Info("No promotions server: no promotion is offered.");
    }
}
