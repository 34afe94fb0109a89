/*
 * Tracks the filters that one virtual sublayer has placed into a WFP sublayer through its session,
 * keyed by filter Key in a concurrent dictionary. AddFilters and RemoveFilters change the
 * dictionary and the session together, and each raises FiltersCollectionChanged once per call when
 * something changed. Clear always raises it. While disabled, incoming filters are deleted instead
 * of added, and Disable clears whatever is present.
 */
using System.Collections.Concurrent;
using UnifiedSDK.Tunnel.Model.WfpInterop;

namespace UnifiedSDK.Tunnel.Model.Wfp;

internal sealed class VirtualSubLayer : IDisposable
{
    private readonly Session session;
    private readonly SubLayer sublayer;
    internal ConcurrentDictionary<Guid, Filter> Filters { get; } = new ConcurrentDictionary<Guid, Filter>();
    internal bool Enabled { get; private set; } = true;

    public VirtualSubLayer(string name, Session session, SubLayer sublayer, bool isEnabled)
    {
        Name = name;
        this.session = session;
        this.sublayer = sublayer;
        Enabled = isEnabled;
    }

    internal event EventHandler<EventArgs>? FiltersCollectionChanged;

    internal string Name { get; }

    public void Dispose()
    {
        Clear();
    }

    internal ConcurrentBag<Filter>? AddFilters(IEnumerable<Filter> filters)
    {
        ConcurrentBag<Filter>? filtersOut = null;

        // Returns null when disabled; otherwise returns the filters actually added, which can be
        // empty.
        if (Enabled)
        {
            filtersOut = new ConcurrentBag<Filter>();
            try
            {
                foreach (var filter in filters)
                {
                    // The suffix is appended before the duplicate check, so stored and incoming
                    // filters are compared with the same suffix. The description is changed even
                    // when the filter is then rejected.
                    filter.Description += ". " + $"Virtual sublayer: {Name}";
                    if (TryAddFilter(filter))
                    {
                        filtersOut.Add(filter);
                    }
                }
            }
            finally
            {
                // Runs even if a filter throws part-way, so filters already added are still
                // reported.
                if (!filtersOut.IsEmpty)
                {
                    FiltersCollectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        else
        {
            foreach (var filter in filters)
            {
                filter.Delete();
            }
        }
        return filtersOut;
    }

    internal void RemoveFilters(IEnumerable<Filter> filters)
    {
        var removed = false;
        try
        {
            foreach (var filter in filters)
            {
                // Only sealed filters, meaning ones with a Session set, may be removed; an
                // unsealed one throws before the dictionary is touched.
                filter.ThrowIfNotSealed();

                if (Filters.TryRemove(filter.Key, out _))
                {
                    filter.Delete();
                    removed = true;
                }
            }
        }
        finally
        {
            if (removed)
            {
                FiltersCollectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    internal void Clear()
    {
        // Filters are deleted through their own session first and then dropped from the
        // dictionary. The event is raised even when nothing was held.
        foreach (var p in Filters) p.Value.Delete();
        Filters.Clear();
        FiltersCollectionChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void Enable()
    {
        Enabled = true;
    }

    internal void Disable()
    {
        Enabled = false;
        Clear();
    }

    private bool TryAddFilter(Filter filter)
    {
        filter.ThrowIfSealed();

        // Duplicates are found with Filter.Equals, which compares content rather than Key, so an
        // identical filter under a new key is still rejected. This scan is linear in the number of
        // filters held.
        if (!Filters.Any(x => x.Value.Equals(filter)))
        {
            if (Filters.TryAdd(filter.Key, filter))
            {
                if (session.TryAddFilter(sublayer, filter))
                {
                    return true;
                }
                // Rolls back the dictionary entry so the dictionary only holds filters the session
                // accepted.
                Filters.TryRemove(filter.Key, out Filter _);
            }
        }

        return false;
    }
}
