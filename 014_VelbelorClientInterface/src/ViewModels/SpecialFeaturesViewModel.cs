/*
 * Records a "SpecialFeatures" UI view event, with a null label, each time this view model is
 * navigated to.
 */
using Prism.Regions;
using Vpn.Client.Interface.ViewModels;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
    public sealed class SpecialFeaturesViewModel : ClientViewModelBase
    {
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            TrackUIViewEvent("SpecialFeatures", null);
        }
    }
}
