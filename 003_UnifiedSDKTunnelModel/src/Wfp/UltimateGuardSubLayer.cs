/*
 * Groups one WFP session and five virtual sublayers (killswitch, DNS, local network, core and
 * route-via-VPN) into one unit that can be cleared, enabled, disabled and disposed together. Each
 * property getter throws NotInitializedException until its field is assigned. IsInitialized is
 * true only once all six are set. After every sublayer is assigned, callers must run
 * SubscribeSubLayers. From then on, any filter change restarts a one-shot timer, and when it fires
 * the merged filter list of all five sublayers is written to the debug log.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Exceptions;

namespace UnifiedSDK.Tunnel.Model.Wfp;

internal sealed class UltimateGuardSubLayer : IDisposable
{
    internal const string GuardName = "UnifiedSDK";
    private readonly Timer logFiltersTimer;
    private readonly ILogger<UltimateGuardSubLayer> logger;

    private WfpInterop.Session? session;
    private VirtualSubLayer? killswitchSubLayer;
    private VirtualSubLayer? dnsSubLayer;
    private VirtualSubLayer? localNetworkSubLayer;
    private VirtualSubLayer? coreSubLayer;
    private VirtualSubLayer? routeViaVpnSubLayer;

    private readonly object guardLock = new();

    public UltimateGuardSubLayer(ILogger<UltimateGuardSubLayer> logger)
    {
        this.logger = logger;

        // The single-argument Timer constructor leaves the timer stopped, so it fires only after
        // SublayerFilterCollectionChanged calls Change.
        logFiltersTimer = new Timer(LogFilters);
    }

    internal VirtualSubLayer KillswitchSubLayer
    {
        get { return killswitchSubLayer ?? throw new NotInitializedException($"{nameof(KillswitchSubLayer)} is not initialized yet."); }
        set { killswitchSubLayer = value; }
    }

    internal VirtualSubLayer DnsSubLayer
    {
        get { return dnsSubLayer ?? throw new NotInitializedException($"{nameof(DnsSubLayer)} is not initialized yet."); }
        set { dnsSubLayer = value; }
    }

    internal VirtualSubLayer LocalNetworkSubLayer
    {
        get { return localNetworkSubLayer ?? throw new NotInitializedException($"{nameof(LocalNetworkSubLayer)} is not initialized yet."); }
        set { localNetworkSubLayer = value; }
    }

    internal VirtualSubLayer CoreSubLayer
    {
        get { return coreSubLayer ?? throw new NotInitializedException($"{nameof(CoreSubLayer)} is not initialized yet."); }
        set { coreSubLayer = value; }
    }

    internal VirtualSubLayer RouteViaVpnSubLayer
    {
        get { return routeViaVpnSubLayer ?? throw new NotInitializedException($"{nameof(RouteViaVpnSubLayer)} is not initialized yet."); }
        set { routeViaVpnSubLayer = value; }
    }

    internal WfpInterop.Session Session
    {
        get { return session ?? throw new NotInitializedException($"{nameof(Session)} is not initialized yet."); }
        set { session = value; }
    }

    internal bool IsInitialized => session != null && killswitchSubLayer != null && dnsSubLayer != null && localNetworkSubLayer != null && coreSubLayer != null && routeViaVpnSubLayer != null;

    public void Dispose()
    {
        // The lock serializes concurrent Dispose calls so the timer and the sublayers are torn
        // down by one caller at a time.
        lock (guardLock)
        {
            logFiltersTimer.Dispose();

            UnsubscribeAndDisposeOldSubLayers();
        }
    }

    /// <summary>
    /// The null-forgiving operators mean every sublayer must already be assigned, or this throws
    /// NullReferenceException. Calling it twice attaches the handler twice, and each change then
    /// restarts the timer twice.
    /// </summary>
    internal void SubscribeSubLayers()
    {
        coreSubLayer!.FiltersCollectionChanged += SublayerFilterCollectionChanged;
        dnsSubLayer!.FiltersCollectionChanged += SublayerFilterCollectionChanged;
        killswitchSubLayer!.FiltersCollectionChanged += SublayerFilterCollectionChanged;
        localNetworkSubLayer!.FiltersCollectionChanged += SublayerFilterCollectionChanged;
        routeViaVpnSubLayer!.FiltersCollectionChanged += SublayerFilterCollectionChanged;
    }

    /// <summary>
    /// Only assigned objects are touched. Each sublayer is unsubscribed before its Dispose, because
    /// that Dispose runs Clear, which raises FiltersCollectionChanged. If the handler were still
    /// attached after Dispose had disposed the timer, its Change call would throw
    /// ObjectDisposedException.
    /// </summary>
    internal void UnsubscribeAndDisposeOldSubLayers()
    {
        if (coreSubLayer is not null)
        {
            coreSubLayer.FiltersCollectionChanged -= SublayerFilterCollectionChanged;
            coreSubLayer.Dispose();
        }

        if (dnsSubLayer is not null)
        {
            dnsSubLayer.FiltersCollectionChanged -= SublayerFilterCollectionChanged;
            dnsSubLayer.Dispose();
        }

        if (killswitchSubLayer is not null)
        {
            killswitchSubLayer.FiltersCollectionChanged -= SublayerFilterCollectionChanged;
            killswitchSubLayer.Dispose();
        }
        if (localNetworkSubLayer is not null)
        {
            localNetworkSubLayer.FiltersCollectionChanged -= SublayerFilterCollectionChanged;
            localNetworkSubLayer.Dispose();
        }
        if (routeViaVpnSubLayer is not null)
        {
            routeViaVpnSubLayer.FiltersCollectionChanged -= SublayerFilterCollectionChanged;
            routeViaVpnSubLayer.Dispose();
        }
        if (session is not null)
        {
            session.Dispose();
        }
    }

    /// <summary>
    /// Skips unassigned sublayers and deletes their filters without changing whether they accept
    /// new ones.
    /// </summary>
    internal void Clear()
    {
        dnsSubLayer?.Clear();
        killswitchSubLayer?.Clear();
        localNetworkSubLayer?.Clear();
        coreSubLayer?.Clear();
        routeViaVpnSubLayer?.Clear();
    }
    /// <summary>
    /// Only allows filters to be added again; filters removed by an earlier Disable are not
    /// restored.
    /// </summary>
    internal void Enable()
    {
        dnsSubLayer?.Enable();
        killswitchSubLayer?.Enable();
        localNetworkSubLayer?.Enable();
        coreSubLayer?.Enable();
        routeViaVpnSubLayer?.Enable();
    }

    /// <summary>
    /// Each sublayer's Disable also clears its filters, and later AddFilters calls on it delete the
    /// passed filters instead of storing them.
    /// </summary>
    internal void Disable()
    {
        dnsSubLayer?.Disable();
        killswitchSubLayer?.Disable();
        localNetworkSubLayer?.Disable();
        coreSubLayer?.Disable();
        routeViaVpnSubLayer?.Disable();
    }

    private void SublayerFilterCollectionChanged(object? sender, EventArgs e)
    {
        // A due time of 100 ms with period -1 (Timeout.Infinite) schedules a single run, and each
        // new change inside that window pushes it back. So twenty changes 50 ms apart produce one
        // log entry, 100 ms after the last change.
        logFiltersTimer.Change(100, -1);
    }

    private void LogFilters(object? state)
    {
        // Runs on a thread-pool thread and does nothing until the session and all sublayers are
        // set.
        if (IsInitialized)
        {
            var sb = new StringBuilder();
            // The concatenation is lazy: Count enumerates the live dictionaries once, and the
            // listing below enumerates them again.
            var filters = coreSubLayer!.Filters
                    .Concat(dnsSubLayer!.Filters)
                    .Concat(killswitchSubLayer!.Filters)
                    .Concat(localNetworkSubLayer!.Filters)
                    .Concat(routeViaVpnSubLayer!.Filters);
            sb.AppendLine($"Applied {filters.Count()} WFP filters:");
            // Entries with a null value are skipped. The rest are ordered highest SourceWeight
            // first and then by name, with one Filter.ToString per line.
            sb.AppendLine(string.Join(Environment.NewLine, filters.Where(p => p.Value != null).OrderByDescending(p => p.Value.SourceWeight).ThenBy(p => p.Value.Name).Select(p => p.ToString())));
            logger.LogDebug(sb.ToString());
        }
    }
}
