// Stand-in for Prism's Prism.Regions.IRegionNavigationService and IRegionNavigationJournal, written
// from the callers in 014 and 026: navigation of one region to a view by name, telling the views and
// view models that implement INavigationAware, and the back journal of those navigations.
using System.Windows;
using Prism.Ioc;

namespace Prism.Regions;

public interface IRegionNavigationService
{
    IRegion Region { get; }

    IRegionNavigationJournal Journal { get; }

    /// <summary>
    /// Shows the view registered under source in the region: an existing view of that type whose
    /// INavigationAware accepts the context, else a new one from the container. The active view is
    /// told OnNavigatedFrom, the target OnNavigatedTo, each with the parameters.
    /// </summary>
    void RequestNavigate(string source, NavigationParameters? navigationParameters);
}

public interface IRegionNavigationJournal
{
    bool CanGoBack { get; }

    /// <summary>Navigates back to the previous entry with the parameters it had.</summary>
    void GoBack();
}

internal sealed class RegionNavigationService : IRegionNavigationService, IRegionNavigationJournal
{
    private readonly IContainerProvider container;
    private readonly Stack<(string Source, NavigationParameters? Parameters)> backStack = new();
    private (string Source, NavigationParameters? Parameters)? current;

    public RegionNavigationService(IRegion region, IContainerProvider container)
    {
        Region = region;
        this.container = container;
    }

    public IRegion Region { get; }

    public IRegionNavigationJournal Journal => this;

    public bool CanGoBack => backStack.Count > 0;

    public void RequestNavigate(string source, NavigationParameters? navigationParameters)
    {
        ArgumentException.ThrowIfNullOrEmpty(source);
        Navigate(source, navigationParameters);
        if (current != null)
            backStack.Push(current.Value);
        current = (source, navigationParameters);
    }

    public void GoBack()
    {
        if (!CanGoBack)
            return;

        var entry = backStack.Pop();
        Navigate(entry.Source, entry.Parameters);
        current = entry;
    }

    private void Navigate(string source, NavigationParameters? navigationParameters)
    {
        var context = new NavigationContext(this, new Uri(source, UriKind.RelativeOrAbsolute), navigationParameters);

        var view = Region.Views.FirstOrDefault(v => IsTarget(v, source, context));
        foreach (var active in Region.ActiveViews)
            ForViewAndViewModel(active, aware => aware.OnNavigatedFrom(context));

        if (view == null)
        {
            // Unity builds a bare object for a name nothing is registered under.
            view = container.Resolve(typeof(object), source);
            if (view == null || view.GetType() == typeof(object))
                throw new InvalidOperationException($"No view is registered under '{source}'.");
            Region.Add(view);
        }

        Region.Activate(view);
        ForViewAndViewModel(view, aware => aware.OnNavigatedTo(context));
    }

    private static bool IsTarget(object view, string source, NavigationContext context)
    {
        var type = view.GetType();
        if (type.Name != source && type.FullName != source)
            return false;

        var aware = view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
        return aware == null || aware.IsNavigationTarget(context);
    }

    private static void ForViewAndViewModel(object view, Action<INavigationAware> action)
    {
        if (view is INavigationAware viewAware)
            action(viewAware);
        if ((view as FrameworkElement)?.DataContext is INavigationAware viewModelAware && !ReferenceEquals(viewModelAware, view))
            action(viewModelAware);
    }
}
