// Stand-in for Prism's region with its ContentControl and Selector adapters, written from the
// callers in 014 and 026: the views of one region, at most one of them active. In a ContentControl
// the active view is its Content; in a Selector (TabControl) the views are its items and the active
// one is the selected item, which the user may also change.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Prism.Regions;

internal sealed class Region : IRegion
{
    private readonly List<object> views = new();
    private readonly List<object> activeViews = new();
    private readonly FrameworkElement host;
    private readonly RegionManager regionManager;

    public Region(string name, FrameworkElement host, RegionManager regionManager)
    {
        Name = name;
        this.host = host;
        this.regionManager = regionManager;
        Views = new ViewsCollection(views);
        ActiveViews = new ViewsCollection(activeViews);
        NavigationService = new RegionNavigationService(this, regionManager.Container);

        if (host is Selector selector)
            selector.SelectionChanged += OnSelectionChanged;
    }

    public string Name { get; }

    public IViewsCollection Views { get; }

    public IViewsCollection ActiveViews { get; }

    public IRegionManager RegionManager => regionManager;

    public IRegionNavigationService NavigationService { get; }

    public IRegionManager Add(object view)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (views.Contains(view))
            throw new InvalidOperationException("The view is already in the region.");

        views.Add(view);
        if (host is Selector selector)
            selector.Items.Add(view);

        return regionManager;
    }

    public void Activate(object view)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (!views.Contains(view))
            throw new ArgumentException("The view is not in the region.", nameof(view));

        activeViews.Clear();
        activeViews.Add(view);
        switch (host)
        {
            case ContentControl contentControl:
                contentControl.Content = view;
                break;
            case Selector selector:
                selector.SelectedItem = view;
                break;
        }
    }

    public void Deactivate(object view)
    {
        ArgumentNullException.ThrowIfNull(view);
        activeViews.Remove(view);
        switch (host)
        {
            case ContentControl contentControl when ReferenceEquals(contentControl.Content, view):
                contentControl.Content = null;
                break;
            case Selector selector when ReferenceEquals(selector.SelectedItem, view):
                selector.SelectedItem = null;
                break;
        }
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes of controls inside the tabs bubble up here too.
        if (!ReferenceEquals(e.OriginalSource, host))
            return;

        activeViews.Clear();
        if (((Selector)host).SelectedItem is { } selected)
            activeViews.Add(selected);
    }

    /// <summary>Enumerates a copy, so a caller may deactivate views while going through them.</summary>
    private sealed class ViewsCollection : IViewsCollection
    {
        private readonly List<object> items;

        public ViewsCollection(List<object> items)
        {
            this.items = items;
        }

        public bool Contains(object value) => items.Contains(value);

        public IEnumerator<object> GetEnumerator() => items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
