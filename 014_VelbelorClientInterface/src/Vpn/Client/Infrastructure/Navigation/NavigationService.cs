// Written for the callers in 014 (no file held it): navigates the Prism regions to the view
// registered under the view type's name; NavigateTo and Navigate(viewName) use the main window's
// presentation region and hand the notes as the "Notes" parameter; a new screen there ends the popup
// over it. A promotion screen that does not let the user leave (ShouldContinueNavigation false, a
// blocking update wall) keeps its region.
// Callers may come from any thread; the regions change on the UI thread.
using System;
using System.Linq;
using System.Windows;
using Prism.Regions;
using Vpn.Client.Interface.ViewModels.Promotions;

namespace Vpn.Client.Infrastructure.Navigation
{
    public sealed class NavigationService : INavigationService
    {
        public const string NotesKey = "Notes";

        private readonly IRegionManager regionManager;

        public NavigationService(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Navigate(string regionName, string viewName, NavigationParameters navigationParameters) =>
            OnUiThread(() =>
            {
                var region = regionManager.Regions[regionName];
                var context = new NavigationContext(region.NavigationService, new Uri(viewName, UriKind.Relative), navigationParameters);
                bool toScreens = regionName == NavigationConsts.RegionNames.MainWindowPresentationRegion && regionManager.Regions.ContainsRegionWithName(RegionName.Popup);
                var popup = toScreens ? regionManager.Regions[RegionName.Popup] : null;

                if (IsBlocked(region, context) || (popup != null && IsBlocked(popup, context)))
                {
                    return;
                }

                regionManager.RequestNavigate(regionName, viewName, navigationParameters);

                // A new screen ends the popup over the screens (privacy-policy update, update wall, dialog).
                if (popup != null)
                {
                    foreach (var view in popup.ActiveViews.ToList())
                    {
                        ((view as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedFrom(context);
                        popup.Deactivate(view);
                    }
                }
            });

        public void Navigate(string viewName) => Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, viewName, navigationParameters: null);

        public void NavigateTo<TView>() => Navigate(typeof(TView).Name);

        public void NavigateTo<TView>(string notes) => NavigateTo<TView>(new NavigationParameters { { NotesKey, notes } });

        public void NavigateTo<TView>(NavigationParameters navigationParameters) =>
            Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, typeof(TView).Name, navigationParameters);

        public void GoBack() =>
            OnUiThread(() => regionManager.Regions[NavigationConsts.RegionNames.MainWindowPresentationRegion].NavigationService.Journal.GoBack());

        // The journal keeps each entry's own parameters, so the notes are not handed on.
        public void GoBack(string notes) => GoBack();

        private static bool IsBlocked(IRegion region, NavigationContext context) =>
            region.ActiveViews.OfType<FrameworkElement>().Any(view => view.DataContext is PromotionViewModelBase promotion && !promotion.ShouldContinueNavigation(context));

        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;

            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
