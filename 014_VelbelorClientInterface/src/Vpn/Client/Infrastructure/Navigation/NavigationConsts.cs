// Written for the callers in 014 (no file held it): the region names of the main window.
namespace Vpn.Client.Infrastructure.Navigation
{
    public static class NavigationConsts
    {
        public static class RegionNames
        {
            public const string MainWindowPresentationRegion = "MainWindowPresentationRegion";
        }
    }

    public static class RegionName
    {
        public const string Popup = "Popup";
    }
}
