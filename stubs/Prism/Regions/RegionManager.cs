// Stand-in for Prism's Prism.Regions.RegionManager, written from the callers in 014 and 026: the
// region manager and its attached properties. A ContentControl or Selector (TabControl) that gets a
// RegionName, and that has (or inherits from its window) a RegionManager, becomes a region of that
// manager; views that navigation adds are resolved from the container by the name they were
// registered under (Unity: RegisterType<object, TView>(name)).
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Ioc;

namespace Prism.Regions;

public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    /// <summary>Inherited: set on a window, every region control inside it finds the manager.</summary>
    public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
        "RegionManager", typeof(IRegionManager), typeof(RegionManager),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnRegionManagerChanged));

    private static readonly DependencyProperty RegionProperty = DependencyProperty.RegisterAttached(
        "Region", typeof(IRegion), typeof(RegionManager), new PropertyMetadata(null));

    private readonly RegionCollection regions = new();

    public RegionManager(IContainerProvider container)
    {
        Container = container ?? throw new ArgumentNullException(nameof(container));
    }

    public IRegionCollection Regions => regions;

    internal IContainerProvider Container { get; }

    public void RequestNavigate(string regionName, string source)
    {
        RequestNavigate(regionName, source, null);
    }

    public void RequestNavigate(string regionName, string source, NavigationParameters? navigationParameters)
    {
        Regions[regionName].NavigationService.RequestNavigate(source, navigationParameters);
    }

    public static void SetRegionName(DependencyObject regionTarget, string regionName)
    {
        ArgumentNullException.ThrowIfNull(regionTarget);
        regionTarget.SetValue(RegionNameProperty, regionName);
    }

    public static string? GetRegionName(DependencyObject regionTarget)
    {
        ArgumentNullException.ThrowIfNull(regionTarget);
        return (string?)regionTarget.GetValue(RegionNameProperty);
    }

    public static void SetRegionManager(DependencyObject target, IRegionManager value)
    {
        ArgumentNullException.ThrowIfNull(target);
        target.SetValue(RegionManagerProperty, value);
    }

    public static IRegionManager? GetRegionManager(DependencyObject target)
    {
        ArgumentNullException.ThrowIfNull(target);
        return (IRegionManager?)target.GetValue(RegionManagerProperty);
    }

    private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => TryCreateRegion(d);

    private static void OnRegionManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => TryCreateRegion(d);

    /// <summary>
    /// Makes the control a region once it has both a name and a manager. The manager may only come
    /// by inheritance once the control is in its window, so a control without one tries again when
    /// it is loaded.
    /// </summary>
    private static void TryCreateRegion(DependencyObject d)
    {
        var name = GetRegionName(d);
        if (string.IsNullOrEmpty(name) || d.GetValue(RegionProperty) != null)
            return;

        if (d is not ContentControl && d is not Selector)
            throw new InvalidOperationException($"Region '{name}': only a ContentControl or a Selector can hold a region, not {d.GetType().Name}.");

        if (GetRegionManager(d) is not RegionManager manager)
        {
            if (d is FrameworkElement element && !element.IsLoaded)
            {
                void OnLoaded(object sender, RoutedEventArgs args)
                {
                    element.Loaded -= OnLoaded;
                    TryCreateRegion(element);
                }

                element.Loaded += OnLoaded;
            }

            return;
        }

        var region = new Region(name, (FrameworkElement)d, manager);
        d.SetValue(RegionProperty, region);
        manager.Regions.Add(region);
    }

    private sealed class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> byName = new(StringComparer.Ordinal);

        public IRegion this[string regionName] =>
            byName.TryGetValue(regionName, out var region)
                ? region
                : throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");

        public bool ContainsRegionWithName(string regionName) => byName.ContainsKey(regionName);

        public void Add(IRegion region)
        {
            if (byName.ContainsKey(region.Name))
                throw new ArgumentException($"Region with name {region.Name} already exists.", nameof(region));

            byName.Add(region.Name, region);
        }

        public IEnumerator<IRegion> GetEnumerator() => byName.Values.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
