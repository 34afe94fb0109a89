/*
 * Runs queued actions one at a time, in the order they were added, on a single dedicated thread
 * that starts in the constructor. Add enqueues an action and signals the worker. The worker drains
 * the queue, logs each outcome and swallows any exception an action throws, then blocks on the
 * signal once nothing is left. Dispose cancels the loop and waits for the thread, so actions still
 * queued at that point never run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using Microsoft.Extensions.Logging;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Handles running tasks in a queue in the background.
/// </summary>
internal sealed class BackgroundQueue : IDisposable
{
    /// <summary>
    /// Held by Add, IsEmpty and the worker's idle check, so enqueue-plus-Set and
    /// empty-check-plus-Reset can never interleave.
    /// </summary>
    private readonly object                  lockObject  = new();
    private readonly ConcurrentQueue<(string? name, Action action)> queue       = new();
    private readonly CancellationTokenSource tokenSource = new();
    /// <summary>
    /// Add sets it for every new action. The worker resets it only while holding the lock and after
    /// seeing an empty queue, so a signal from Add cannot be cleared before its action is picked
    /// up.
    /// </summary>
    private readonly ManualResetEventSlim    onAdded     = new();
    private readonly ILogger<BackgroundQueue> logger;
    private readonly Thread backgroundThread;

    /// <summary>
    /// Initializes a new instance of the <see cref="BackgroundQueue"/> class.
    /// </summary>
    public BackgroundQueue(ILogger<BackgroundQueue> logger)
    {
        this.logger      = logger;
        backgroundThread = new(DoWork);
        backgroundThread.Start();
    }

    public bool IsEmpty
    {
        get
        {
            lock (lockObject)
            {
                return queue.IsEmpty;
            }
        }
    }

    /// <summary>
    /// Adds a new action that will be automatically invoked in the background 
    /// </summary>
    /// <param name="action">The action to invoke.</param>
    /// <param name="name">An optional name of the action used for logging.</param>
    public void Add(Action action, string? name = null)
    {
        lock (lockObject)
        {
            queue.Enqueue((name, action));
            onAdded.Set();
            logger.LogDebug("Enqueued {ActionName}. Total actions: {Count}",
                string.IsNullOrEmpty(name) ? "unnamed action" : $"'{name}' action", queue.Count);
        }
    }

    /// <summary>
    /// Stops the background thread and releases the resources.
    /// </summary>
    public void Dispose()
    {
        // Cancelling wakes the worker out of Wait and ends the loop; an action that is already
        // running still finishes first.
        tokenSource.Cancel();

        // Joining before the token source and event are disposed keeps the worker from touching
        // them after they are released.
        backgroundThread.Join();
        tokenSource.Dispose();
        onAdded.Dispose();
        GC.SuppressFinalize(this);
    }

    private void DoWork(object? obj)
    {
        try
        {
            while (!tokenSource.Token.IsCancellationRequested)
            {
                if (queue.TryDequeue(out (string? name, Action action) item))
                {
                    try
                    {
                        item.action();
                        logger.LogDebug("[BackgroundQueue] Processed {ActionName}. {Count} left.",
                            string.IsNullOrEmpty(item.name) ? "unnamed action" : $"'{item.name}' action", queue.Count);
                    }
                    catch (AggregateException e)
                    {
                        // For an AggregateException the inner exception is logged when there is
                        // one, so the underlying failure is recorded.
                        logger?.LogError(e.InnerException ?? e, "[BackgroundQueue] failed for {ActionName}.",
                            string.IsNullOrEmpty(item.name) ? "unnamed action" : $"'{item.name}' action");
                    }
                    catch (Exception e)
                    {
                        logger?.LogError(e, "[BackgroundQueue] failed for {ActionName}",
                            string.IsNullOrEmpty(item.name) ? "unnamed action" : $"'{item.name}' action");
                    }
                    continue;
                }

                lock (lockObject)
                {
                    // An Add may have come in after TryDequeue failed; rechecking under the lock
                    // avoids resetting the event over that action.
                    if (!queue.IsEmpty)
                    {
                        continue;
                    }
                    onAdded.Reset();
                }
                // Returns on a new Add, after one second at most, or on cancellation, which throws
                // OperationCanceledException and ends the thread through the catch below.
                onAdded.Wait(1000, tokenSource.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
