// Written for the callers in 014 (no file held it): the promotions to show: the banner, and full-screen promotions
// requested at a time.
using System;
using Foundation.Common;

namespace Vpn.Client.Services.Promotion
{
    public interface IPromotionService
    {
        void Initialize();

        Promotion VisibleBanner { get; }

        event EventHandler<ValueEventArgs<Promotion>> BannerPromotionChanged;

        event EventHandler<ValueEventArgs<PromotionRequestedEventArgs>> FullPromotionRequested;
    }
}
