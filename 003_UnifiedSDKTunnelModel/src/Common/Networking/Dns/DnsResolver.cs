namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Backend.UserApi.Model.Exceptions;
using Backend.UserApi.Model.Network;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client;

/// <summary>
/// Serves host entries from a per-host cache and falls back to the cached entry when a live lookup
/// fails or times out. Keys are the exact strings passed in, compared case-sensitively, so
/// differently spelled names get separate entries.
/// </summary>
internal sealed class DnsResolver : IDnsResolver, IDisposable
{
    /// <summary>
    /// Checked against DnsCache.RetryCount. UpdateDomainCache resets that count to 0 before each
    /// refresh.
    /// </summary>
    private const int RetryLimit = 5;
    /// <summary>
    /// Milliseconds to wait for a live answer before falling back. This is shorter than the 3000 ms
    /// socket timeout in DnsClient, so the query usually keeps running in the background after this
    /// wait ends.
    /// </summary>
    private const int Timeout = 2000;

    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);
    /// <summary>
    /// The timer first fires one minute after construction and then every minute.
    /// </summary>
    private static readonly TimeSpan UpdateExpiredCacheInterval = TimeSpan.FromMinutes(1);

    private readonly ILogger<DnsResolver> logger;
    private readonly Timer updateExpiredCacheTimer;
    /// <summary>
    /// Serializes timer-driven and manual cache updates with Dispose. Dispose cannot stop the timer
    /// until a running update pass has left the lock.
    /// </summary>
    private readonly object updateCacheLockObject = new();
    private readonly ConcurrentDictionary<string, DnsCache> cache = new();
    private readonly CancellationTokenSource disposeCancellationTokenSource = new();
    private readonly DnsClient dnsClient = new();

    public DnsResolver(ILogger<DnsResolver> logger)
    {
        this.logger = logger;
        this.updateExpiredCacheTimer = new Timer(this.UpdateExpiredCache, null, UpdateExpiredCacheInterval, UpdateExpiredCacheInterval);
    }

    public void Dispose()
    {
        // Cancel before taking the lock so a running update pass stops at its next host and
        // releases the lock sooner.
        this.disposeCancellationTokenSource.Cancel();

        lock (this.updateCacheLockObject)
        {
            // -1 disables both the due time and the period. A callback that is already queued can
            // still run and take the lock afterwards.
            this.updateExpiredCacheTimer.Change(-1, -1);
        }

        try
        {
            Task.WhenAll(this.cache.Values.Where(p => p.Task != null).Select(p => p.Task!).ToList());
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "DnsResolver disposing failed.");
        }

        this.disposeCancellationTokenSource.Dispose();
        this.updateExpiredCacheTimer.Dispose();
    }

    /// <summary>
    /// Gets the <see cref="HostEntry"/> from the cache.
    /// </summary>
    /// <exception cref="KeyNotFoundException">Throws if cached data not found for a host.</exception>
    public HostEntry FromCache(string hostNameOrAddress)
    {
        // A key can exist without an Entry when GetOrAdd created it but no lookup has succeeded
        // yet. That case throws just like a missing key.
        if (this.cache.TryGetValue(hostNameOrAddress, out var entry))
        {
            if (entry.Entry != null)
            {
                this.logger.LogDebug($"DNS for '{hostNameOrAddress}' returned from the cache.");

                return entry.Entry;
            }

            throw new KeyNotFoundException($"No cached data for the host: {hostNameOrAddress}");
        }

        throw new KeyNotFoundException($"No cached data for the host: {hostNameOrAddress}");
    }

    /// <summary>
    /// Resolves multiple DNS requests and returns list of <see cref="HostEntry"/> result.
    /// </summary>
    /// <param name="hostNamesOrAddresses">List of host names or IP addresses to resolve.</param>
    /// <param name="noCache">Ignore data from cache and resolve DNS from a system DNS server.</param>
    /// <param name="timeout">Timeout for a single DNS request.</param>
    /// <returns>List of <see cref="HostEntry"/> per each successfully resolved DNS request</returns>
    /// <exception cref="SystemDnsServersNotFoundException">Throws if "noCache" is true and no system DNS servers found.</exception>
    public IEnumerable<HostEntry> Resolve(IEnumerable<string> hostNamesOrAddresses, bool noCache = false, int? timeout = default)
        => this.ResolveAsync(hostNamesOrAddresses, noCache, timeout).GetAwaiter().GetResult();

    /// <summary>
    /// Resolves a single DNS request and returns <see cref="HostEntry"/>.
    /// </summary>
    /// <param name="hostNameOrAddress">A host name or IP address to resolve.</param>
    /// <param name="noCache">Ignore data from cache and resolve DNS from a system DNS server.</param>
    /// <param name="timeout">Timeout for a single DNS request.</param>
    /// <param name="dnsServers">Send DNS request to the specified DNS servers or system DNS servers if the list is null or empty.</param>
    /// <returns>The <see cref="HostEntry"/> entry for the resolved domain.</returns>
    /// <exception cref="ArgumentException">Throws if the domain length is greater than 255 characters.</exception>
    /// <exception cref="SystemDnsServersNotFoundException">Throws if "noCache" is true and "dnsServers" is null or empty</exception>
    /// <exception cref="InvalidDataException">Throws if DNS server returns an invalid DNS packet</exception>
    /// <exception cref="UnexpectedDnsCommandCodeException">Throws if DNS server returns an unexpected response</exception>
    /// <exception cref="EntryPointNotFoundException">Throws if DNS server or system DNS servers not found.</exception>
    public HostEntry Resolve(string hostNameOrAddress, bool noCache = false, int? timeout = default, IEnumerable<System.Net.IPAddress>? dnsServers = null)
        => this.ResolveAsync(hostNameOrAddress, noCache, timeout, dnsServers).GetAwaiter().GetResult();

    /// <summary>
    /// Resolves multiple DNS requests and returns list of <see cref="HostEntry"/> result.
    /// </summary>
    /// <param name="hostNamesOrAddresses">List of host names or IP addresses to resolve.</param>
    /// <param name="noCache">Ignore data from cache and resolve DNS from a system DNS server.</param>
    /// <param name="timeout">Timeout for a single DNS request.</param>
    /// <returns>List of <see cref="HostEntry"/> per each successfully resolved DNS request</returns>
    /// <exception cref="SystemDnsServersNotFoundException">Throws if "noCache" is true and no system DNS servers found.</exception>
    public async Task<IEnumerable<HostEntry>> ResolveAsync(IEnumerable<string> hostNamesOrAddresses, bool noCache = false, int? timeout = default)
    {
        IEnumerable<System.Net.IPAddress>? systemDnsServers = null;

        // System servers are fetched only if a live query may be needed. When every host is
        // already a key, null is passed on and DnsClient looks up the system servers itself. An IP
        // literal is never a key, so it always triggers this check.
        if (noCache || !hostNamesOrAddresses.All(this.cache.ContainsKey))
        {
            systemDnsServers = NetworkInterfaceCatalog.GetSystemDnsServers();

            // An empty server list fails the whole batch up front instead of failing each host
            // separately.
            if (!systemDnsServers.Any())
            {
                throw new SystemDnsServersNotFoundException();
            }
        }

        var hostEntries = new List<HostEntry>();

        // Hosts are resolved one after another. Three hosts that all time out take about 3 × 2000
        // ms = 6 s. Failed hosts are dropped, so the result can be shorter than the input and out
        // of step with it.
        foreach (var hostNameOrAddress in hostNamesOrAddresses)
        {
            try
            {
                hostEntries.Add(await this.ResolveAsync(hostNameOrAddress, noCache, timeout, systemDnsServers).ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                this.logger.LogDebug($"DNS resolving failed for {hostNameOrAddress}.", ex);
            }
        }

        return hostEntries;
    }

    /// <summary>
    /// Resolves a single DNS request and returns <see cref="HostEntry"/>.
    /// </summary>
    /// <param name="hostNameOrAddress">A host name or IP address to resolve.</param>
    /// <param name="noCache">Ignore data from cache and resolve DNS from a system DNS server.</param>
    /// <param name="timeout">Timeout for a single DNS request.</param>
    /// <param name="dnsServers">Send DNS request to the specified DNS servers or system DNS servers if the list is null or empty.</param>
    /// <returns>The <see cref="HostEntry"/> entry for the resolved domain.</returns>
    /// <exception cref="ArgumentException">Throws if the domain length is greater than 255 characters.</exception>
    /// <exception cref="SystemDnsServersNotFoundException">Throws if "noCache" is true and "dnsServers" is null or empty</exception>
    /// <exception cref="InvalidDataException">Throws if DNS server returns an invalid DNS packet</exception>
    /// <exception cref="UnexpectedDnsCommandCodeException">Throws if DNS server returns an unexpected response</exception>
    /// <exception cref="EntryPointNotFoundException">Throws if DNS server or system DNS servers not found.</exception>
    public Task<HostEntry> ResolveAsync(string hostNameOrAddress, bool noCache = false, int? timeout = default, IEnumerable<System.Net.IPAddress>? dnsServers = null)
        => Task.Run(() =>
        {
            // IP literals are returned directly and never touch the cache or the network.
            if (System.Net.IPAddress.TryParse(hostNameOrAddress, out var ipAddress))
            {
                return new HostEntry(hostNameOrAddress, new[]
                {
                    ipAddress
                });
            }

            var totalStopWatch = Stopwatch.StartNew();
            var currentStopWatch = Stopwatch.StartNew();
            DnsCache? cacheEntry = null;

            try
            {
                // The entry is created before any lookup, so the timer and UpdateCache will also
                // visit hosts that have never resolved.
                cacheEntry = this.cache.GetOrAdd(hostNameOrAddress, key => new DnsCache(key));

                // noCache only skips reading the cache. A successful result is still written to it
                // below.
                if (!noCache && cacheEntry.Entry != null)
                {
                    totalStopWatch.Stop();
                    currentStopWatch.Stop();
                    this.logger.LogDebug($"DNS for '{hostNameOrAddress}' returned from the cache.");

                    return cacheEntry.Entry;
                }

                // No cancellation token is passed, so this query keeps running after the timeout
                // below.
                var continueTask = this.dnsClient.ResolveAsync(hostNameOrAddress, dnsServers?.ToList());

                var task = Task.Delay(timeout ?? Timeout);
                // Blocks this pool thread. An index of 1 means the delay finished first.
                var result = Task.WaitAny(continueTask, task);

                if (result == 1)
                {
                    // timeout case
                    // caching task for a completing in the following steps:
                    // - expiration;
                    // - success
                    if (!cacheEntry.IsUpdating)
                    {
                        this.ContinueInBackground(continueTask, cacheEntry, currentStopWatch, noCache, dnsServers);
                    }
                    else
                    {
                        currentStopWatch.Stop();
                    }

                    totalStopWatch.Stop();

                    // If the host has no Entry, FromCache throws KeyNotFoundException. The catch
                    // below cannot serve a cached entry either, so that exception reaches the
                    // caller.
                    if (!noCache)
                    {
                        this.logger.LogDebug($"DNS resolving failed by timeout for '{hostNameOrAddress}' in {totalStopWatch.ElapsedMilliseconds} msec. Returns entry from the cache.");

                        return this.FromCache(hostNameOrAddress);
                    }

                    this.logger.LogDebug($"DNS resolving failed by timeout for '{hostNameOrAddress}' in {totalStopWatch.ElapsedMilliseconds} msec.");

                    // With noCache the caller gets TaskCanceledException even though nothing was
                    // cancelled.
                    throw new TaskCanceledException();
                }

                currentStopWatch.Stop();

                if (continueTask.Exception != null)
                {
                    // No retries are scheduled once Dispose has started.
                    if (!this.disposeCancellationTokenSource.IsCancellationRequested)
                    {
                        // Missing DNS servers are treated as final and are not retried.
                        if (continueTask.Exception?.InnerException is SystemDnsServersNotFoundException)
                        {
                            this.logger.LogDebug(continueTask.Exception, $"DNS resolving failed for domain '{hostNameOrAddress}'. Stop retry.");
                        }
                        else
                        {
                            this.logger.LogDebug(continueTask.Exception, $"DNS resolving failed for domain '{hostNameOrAddress}'. Retry in {RetryDelay} msec.");

                            this.RetryResolve(cacheEntry, noCache, dnsServers);
                        }
                    }

                    // Rethrows the inner exception of the AggregateException. The catch
                    // below may still return a cached entry.
                    ExceptionDispatchInfo.Capture(continueTask.Exception!.InnerException ?? continueTask.Exception!).Throw();
                }

                // A null entry means the replies carried no usable address. That becomes
                // EntryPointNotFoundException, which UpdateDomainCache ignores without logging.
                var hostEntry = continueTask.Result.ToEntry();

                if (hostEntry != null)
                {
                    cacheEntry.SetEntry(hostEntry);

                    totalStopWatch.Stop();

                    this.logger.LogDebug($"DNS resolved for '{hostNameOrAddress}' in {totalStopWatch.ElapsedMilliseconds} msec. Found {continueTask.Result.AnswersCount} address{(continueTask.Result.AnswersCount == 1 ? string.Empty : "es")}.");

                    return hostEntry;
                }

                throw new EntryPointNotFoundException();
            }
            catch (Exception ex)
            {
                totalStopWatch.Stop();

                // Any failure, including the timeout path, falls back to the last good entry
                // unless noCache is set.
                if (!noCache && cacheEntry != null && cacheEntry.Entry != null)
                {
                    this.logger.LogDebug(ex, $"DNS resolving failed for '{hostNameOrAddress}' in {totalStopWatch.ElapsedMilliseconds} msec. Returns {(cacheEntry.Entry.AddressListIPv4?.Count ?? 0) + (cacheEntry.Entry.AddressListIPv6?.Count ?? 0)} addresses from the cache.");

                    return cacheEntry.Entry;
                }

                // Keeps the original stack trace. The bare throw after it is never reached and
                // only lets the lambda compile.
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        });

    /// <summary>
    /// Force to cache update for all non expired entries.
    /// </summary>
    public void UpdateCache()
    {
        // Refreshes every entry that is not already updating, whether or not it has expired. This
        // runs synchronously under the lock, one host at a time, and each host can block for up to
        // the 2000 ms wait.
        lock (this.updateCacheLockObject)
        {
            var cacheEntries = this.cache.Where(p => !p.Value.IsUpdating).ToList();

            this.UpdateCacheEntriesCollection(cacheEntries);
        }
    }

    /// <summary>
    /// Timer callback on the thread pool. An overlapping tick waits on the lock instead of running
    /// in parallel.
    /// </summary>
    private void UpdateExpiredCache(object? state)
    {
        lock (this.updateCacheLockObject)
        {
            // ToList takes a snapshot, so hosts added during this pass are picked up on a later
            // tick.
            var cacheEntries = this.cache.Where(p => p.Value.IsExpired && !p.Value.IsUpdating).ToList();

            this.UpdateCacheEntriesCollection(cacheEntries);
        }
    }

    private void UpdateCacheEntriesCollection(List<KeyValuePair<string, DnsCache>> cacheEntries)
    {
        if (cacheEntries.Count == 0)
        {
            return;
        }

        // One lookup of the system servers is shared by every host in this pass.
        var systemDnsServers = NetworkInterfaceCatalog.GetSystemDnsServers();

        if (systemDnsServers.Count == 0)
        {
            this.logger.LogDebug("No system DNS servers found. Cache update skipped.");

            return;
        }

        foreach (var item in cacheEntries)
        {
            // Dispose is checked between hosts. A host already being resolved runs to completion.
            if (this.disposeCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            this.UpdateDomainCache(item, systemDnsServers);
        }
    }

    private void UpdateDomainCache(KeyValuePair<string, DnsCache> item, List<System.Net.IPAddress> systemDnsServers)
    {
        try
        {
            // Gives each refresh the full RetryLimit budget.
            item.Value.RetryCount = 0;

            this.logger.LogDebug($"Begin DNS cache update for {item.Key}.");

            // noCache forces a live query. A timeout surfaces as TaskCanceledException, an
            // OperationCanceledException, and is ignored because the query continues in the
            // background.
            this.ResolveAsync(item.Key, true, dnsServers: systemDnsServers).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
        catch (Exception ex)
        {
            this.logger.LogDebug(ex, $"DNS cache update failed. Host: {item.Key}");
        }
    }

    private void ContinueInBackground(Task<DnsMessage> backgroundTask, DnsCache cache, Stopwatch stopWatch, bool noCache, IEnumerable<System.Net.IPAddress>? dnsServers = null)
    {
        // Records this task on the entry. The cache.Task == backgroundTask check below compares
        // against it.
        cache.Retry(backgroundTask);

        backgroundTask.ContinueWith(t =>
        {
            try
            {
                // A successful result is stored even while disposing.
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var hostEntry = t.Result.ToEntry();

                    if (hostEntry != null)
                    {
                        cache.SetEntry(hostEntry);
                        stopWatch.Stop();

                        this.logger.LogDebug($"DNS resolved for '{hostEntry.HostName}' in the background in {stopWatch.ElapsedMilliseconds} msec. Found {t.Result.AnswersCount} address{(t.Result.AnswersCount == 1 ? string.Empty : "es")}.");
                    }
                }
                else if (!this.disposeCancellationTokenSource.IsCancellationRequested && cache.Task == backgroundTask && cache.IsExpired)
                {
                    // This point is reached only when not disposing, no newer task has replaced
                    // this one on the entry, and the entry is expired. A failed query for an entry
                    // that is still fresh just stops retrying.
                    if (t.Exception?.InnerException is SystemDnsServersNotFoundException)
                    {
                        this.logger.LogDebug(t.Exception, $"DNS resolving failed for domain '{cache.Domain}'. Stop retry");

                        cache.StopRetry();
                    }
                    else
                    {
                        this.logger.LogDebug(t.Exception, $"DNS resolving failed for domain '{cache.Domain}'. Retry in {RetryDelay} msec.");

                        this.RetryResolve(cache, noCache, dnsServers);
                    }
                }
                else
                {
                    cache.StopRetry();
                }
            }
            catch (Exception ex)
            {
                this.logger.LogDebug(ex, $"DNS resolving failed for domain '{cache.Domain}'");
            }
        });
    }

    private void RetryResolve(DnsCache entry, bool noCache = false, IEnumerable<System.Net.IPAddress>? dnsServers = null)
    {
        // After the limit is reached the entry makes no further attempts until a cache update
        // resets RetryCount.
        if (entry.RetryCount >= RetryLimit)
        {
            this.logger.LogDebug($"Max DNS retry count for '{entry.Domain}' has been reached. Retry skipped.");

            entry.StopRetry();

            return;
        }

        // The lookup starts after RetryDelay (5 s) and handles its own cache write and any further
        // retry. retryTask completes once that lookup has been started.
        var retryTask = Task.Delay(RetryDelay)
            .ContinueWith(_ => this.ResolveAsync(entry.Domain, noCache, dnsServers: dnsServers).ConfigureAwait(false));

        entry.Retry(retryTask);
    }
}
