// Written for the callers in 014 (no file held it): MainViewModel names the region of the application's screens by
// nameof(ApplicationViewModel); the class carries that name.
namespace Velbelor.Client.Interface.ViewModels
{
    internal static class ApplicationViewModel
    {
    }
}
