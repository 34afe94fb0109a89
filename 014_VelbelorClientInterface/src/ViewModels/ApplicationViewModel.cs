// Written for the callers in 014 (no file held it): MainViewModel names the region of the
// application's screens (NavigationConsts.RegionNames.MainWindowPresentationRegion) by
// nameof(ApplicationViewModel); the class carries that name.
namespace Velbelor.Client.Interface.ViewModels
{
    internal static class ApplicationViewModel
    {
    }
}
