// Written for the callers in 014 (no file held it): a view model that shows promotion content and runs its actions.
// ShouldContinueNavigation answers whether the user may navigate away from it.
using Foundation.Common.Data;
using Foundation.Common.Rpc.Promotions;
using Foundation.Common.Serialization;
using Prism.Regions;
using Unity;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Promotion;

namespace Vpn.Client.Interface.ViewModels.Promotions
{
    public abstract class PromotionViewModelBase : ClientViewModelBase
    {
        private string promotionContent;

        [Dependency]
        public IPromotionService PromotionService { get; set; }

        public string PromotionContent
        {
            get => promotionContent;
            set => SetProperty(ref promotionContent, value);
        }

        public virtual bool ShouldContinueNavigation(NavigationContext navigationContext) => true;

        protected void ExecutePromoAction(PromotionAction action, string placement, DynamicBag data)
        {
            if (action == null)
            {
                return;
            }

            TrackUIClickEvent(new UIEventDescription
            {
                Action = action.Name,
                Placement = placement,
                Notes = data == null ? null : ObjectFormatter.FormatToJson(data),
            });

            if (action.Url != null)
            {
                BrowserService.OpenUrl(action.Url);
            }
        }
    }
}
