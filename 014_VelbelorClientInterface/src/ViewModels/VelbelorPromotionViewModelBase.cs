/*
 * Shows a promotion banner on screens built on this base. Initialize subscribes to banner changes
 * and Dispose removes that handler, so Dispose must follow Initialize. Each navigation shows the
 * banner that is visible at that moment.
 */
namespace Velbelor.Client.Interface.ViewModels;

using Velbelor.Client.Interface.Views;

using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Rpc.Promotions;

using Prism.Commands;
using Prism.Regions;

using System;
using System.Windows.Input;

using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Promotion;

internal abstract class VelbelorPromotionViewModelBase : VelbelorViewModelBase, IDisposable
{
    public ICommand BannerPromotionActionCommand => new DelegateCommand<PromotionAction>(this.ExecuteBannerAction);

    public override void Initialize()
    {
        base.Initialize();
        this.PromotionService.BannerPromotionChanged += this.OnBannerPromotionChanged;
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);
        this.UpdateBanner(this.PromotionService.VisibleBanner);
    }

    private void ExecuteBannerAction(PromotionAction action)
    {
        // Reads the banner id when the action runs, which can differ from the banner that was
        // shown if it changed in between.
        this.ExecutePromoAction(action, "Promo.Banner", new DynamicBag { { "PromotionId", this.PromotionService.VisibleBanner.Id } });
    }

    private void OnBannerPromotionChanged(object? sender, ValueEventArgs<Promotion> e) => this.UpdateBanner(e.Value);

    private void UpdateBanner(Promotion? promotion)
    {
        // Shows the banner for the "UpdateProgress" template even without banner content, falling
        // back to its general Content.
        if (promotion?.TemplateId == "UpdateProgress" || promotion?.BannerContent != null)
        {
            // Logs a view event only when going from no banner to a banner; swapping one banner
            // for another is not tracked again.
            if (this.PromotionContent == null)
            {
                this.TrackUIViewEvent("Promo.Banner", new DynamicBag { { "PromotionId", promotion.Id } });
            }

            this.PromotionContent = promotion.BannerContent ?? promotion.Content;
        }
        else
        {
            // A null promotion, or one with neither the template nor banner content, hides the
            // banner.
            this.PromotionContent = null;
        }
    }

    public virtual void Dispose()
    {
        this.PromotionService.BannerPromotionChanged -= this.OnBannerPromotionChanged;
    }
}
