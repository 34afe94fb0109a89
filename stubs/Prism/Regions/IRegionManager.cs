// Stand-in for Prism's Prism.Regions.IRegionManager and IRegionCollection, written from the callers
// in 014 and 026: the named regions of the application and navigation into them.
namespace Prism.Regions;

public interface IRegionManager
{
    IRegionCollection Regions { get; }

    /// <summary>Navigates the named region to the view registered under source (see IRegionNavigationService).</summary>
    void RequestNavigate(string regionName, string source);

    void RequestNavigate(string regionName, string source, NavigationParameters? navigationParameters);
}

public interface IRegionCollection : IEnumerable<IRegion>
{
    /// <summary>The region of that name; KeyNotFoundException when no control has that region name yet.</summary>
    IRegion this[string regionName] { get; }

    bool ContainsRegionWithName(string regionName);

    void Add(IRegion region);
}
