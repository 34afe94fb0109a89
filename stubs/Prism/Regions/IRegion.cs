// Stand-in for Prism's Prism.Regions.IRegion and IViewsCollection, written from the callers in 014
// and 026: a named place in the window that holds views, one of them (or none) active.
namespace Prism.Regions;

public interface IRegion
{
    string Name { get; }

    IViewsCollection Views { get; }

    IViewsCollection ActiveViews { get; }

    IRegionManager RegionManager { get; }

    IRegionNavigationService NavigationService { get; }

    /// <summary>Adds the view to the region; it is shown once it is activated.</summary>
    IRegionManager Add(object view);

    void Activate(object view);

    void Deactivate(object view);
}

public interface IViewsCollection : IEnumerable<object>
{
    bool Contains(object value);
}
