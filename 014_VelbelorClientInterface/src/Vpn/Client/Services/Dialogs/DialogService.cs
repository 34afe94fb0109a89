// Written for the callers in 014 (no file held it): a dialog is a view shown in the main window's
// popup region (RegionName.Popup); DismissDialog tells its view model it was left, clears the region
// and runs the onClosed action it was shown with (on the UI thread).
using System;
using System.Linq;
using System.Windows;
using Prism.Regions;
using Vpn.Client.Infrastructure.Navigation;

namespace Vpn.Client.Services.Dialogs
{
    public sealed class DialogService : IDialogService
    {
        private readonly IRegionManager regionManager;
        private readonly IRegionService regionService;
        private Action onClosed;

        public DialogService(IRegionManager regionManager, IRegionService regionService)
        {
            this.regionManager = regionManager;
            this.regionService = regionService;
        }

        public void Show<TView>() => Show<TView>(null, null);

        public void Show<TView>(NavigationParameters parameters) => Show<TView>(parameters, null);

        public void Show<TView>(NavigationParameters parameters, Action onClosed)
        {
            this.onClosed = onClosed;
            regionService.Show(RegionName.Popup, typeof(TView), parameters);
        }

        public void DismissDialog()
        {
            var dispatcher = Application.Current?.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(DismissDialog);
                return;
            }

            var region = regionManager.Regions[RegionName.Popup];
            var context = new NavigationContext(region.NavigationService, new Uri(RegionName.Popup, UriKind.Relative), null);

            foreach (var aware in region.ActiveViews.OfType<FrameworkElement>().Select(view => view.DataContext).OfType<INavigationAware>())
            {
                aware.OnNavigatedFrom(context);
            }

            regionService.Clear(RegionName.Popup);
            var closed = onClosed;
            onClosed = null;
            closed?.Invoke();
        }
    }
}
