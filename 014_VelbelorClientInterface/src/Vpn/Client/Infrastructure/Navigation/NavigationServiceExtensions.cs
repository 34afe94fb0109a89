// Written for the callers in 014 (no file held it): the launch strategies that open a popup call
// Navigate with the argument name "parameters"; this is that form of INavigationService.Navigate.
using Prism.Regions;

namespace Vpn.Client.Infrastructure.Navigation
{
    public static class NavigationServiceExtensions
    {
        public static void Navigate(this INavigationService navigationService, string regionName, string viewName, NavigationParameters parameters) =>
            navigationService.Navigate(regionName, viewName, navigationParameters: parameters);
    }
}
