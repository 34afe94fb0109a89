// Written for the callers in 014 (no file held it): region navigation by view name. NavigateTo and
// Navigate(viewName) show a view in the main window's presentation region; the notes string is
// handed to the target as its "Notes" parameter.
using Prism.Regions;

namespace Vpn.Client.Infrastructure.Navigation
{
    public interface INavigationService
    {
        void Navigate(string regionName, string viewName, NavigationParameters navigationParameters);

        void Navigate(string viewName);

        void NavigateTo<TView>();

        void NavigateTo<TView>(string notes);

        void NavigateTo<TView>(NavigationParameters navigationParameters);

        void GoBack();

        void GoBack(string notes);
    }
}
