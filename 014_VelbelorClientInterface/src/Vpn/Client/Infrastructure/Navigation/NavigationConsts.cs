// Written for the callers in 014 (no file held it): the region names of the main window.
namespace Vpn.Client.Infrastructure.Navigation
{
    public static class NavigationConsts
    {
        public static class RegionNames
        {
            // MainViewModel names this region by nameof(ApplicationViewModel).
            public const string MainWindowPresentationRegion = "ApplicationViewModel";
        }
    }

    public static class RegionName
    {
        public const string Popup = "Popup";
    }
}
