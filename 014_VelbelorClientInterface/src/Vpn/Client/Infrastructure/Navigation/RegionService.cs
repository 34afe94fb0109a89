// Written for the callers in 014 (no file held it): shows a view in a region by navigating the region
// to the view's type name (so its view model gets the parameters), and clears the region by
// deactivating its views. Runs on the UI thread.
using System;
using System.Linq;
using System.Windows;
using Prism.Regions;

namespace Vpn.Client.Infrastructure.Navigation
{
    public sealed class RegionService : IRegionService
    {
        private readonly IRegionManager regionManager;

        public RegionService(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Show(string regionName, Type viewType, NavigationParameters parameters) =>
            OnUiThread(() => regionManager.RequestNavigate(regionName, viewType.Name, parameters));

        public void Clear(string regionName) =>
            OnUiThread(() =>
            {
                var region = regionManager.Regions[regionName];

                foreach (var view in region.ActiveViews.ToList())
                {
                    region.Deactivate(view);
                }
            });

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
