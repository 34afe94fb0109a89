// Stand-in for Prism's Prism.Regions.NavigationContext, written from the callers in 014 and 026:
// what a navigation hands to INavigationAware (the region's navigation service, the target and its
// parameters).
namespace Prism.Regions;

public class NavigationContext
{
    public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters? navigationParameters)
    {
        NavigationService = navigationService;
        Uri = uri;
        Parameters = navigationParameters ?? new NavigationParameters();
    }

    public IRegionNavigationService NavigationService { get; }

    public Uri Uri { get; }

    public NavigationParameters Parameters { get; }
}
