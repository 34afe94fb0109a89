// Stand-in for Prism's Prism.Regions.INavigationAware, written from the callers in 014 and 026: a
// view or view model that region navigation asks and tells about navigation.
namespace Prism.Regions;

public interface INavigationAware
{
    /// <summary>True when this existing view can take the navigation instead of a new one.</summary>
    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedTo(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}
