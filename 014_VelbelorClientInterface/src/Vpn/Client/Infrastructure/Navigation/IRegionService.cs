// Written for the callers in 014 (no file held it): shows a view, created with its view model, in a
// named region (the alerts use it), and clears the region again.
using System;
using Prism.Regions;

namespace Vpn.Client.Infrastructure.Navigation
{
    public interface IRegionService
    {
        void Show(string regionName, Type viewType, NavigationParameters parameters);

        void Clear(string regionName);
    }
}
