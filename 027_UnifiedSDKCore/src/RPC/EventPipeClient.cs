/*
 * Receives event messages over a pipe and republishes them as .NET events. Start runs RunLoop on
 * the thread pool under a fresh cancellation source, and Stop cancels that loop and waits for it.
 * Each EventResponse goes to HandleEventResponse, which first writes a confirmation with the event
 * id back through Pipe and then raises one event for each non-null payload. FailedAttempts and
 * ReconnectDelay keep a backoff value that grows after repeated failures and resets on success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model.EventArgs;

namespace UnifiedSDK.Core.RPC;

internal sealed partial class EventPipeClient : IDisposable
{
    public event EventHandler<StateChangedEventArgs> StateChanged;

    public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

    public event EventHandler<TrafficChangedEventArgs> TrafficChanged;

    public event EventHandler<ProcessExitedEventArgs> ProcessExited;

    public event EventHandler<ProcessExitedEventArgs> HydraProcessExiting;

    public event EventHandler<HydraUnsafeBlockedResourceEventArgs> HydraUnsafeBlockedResource;

    public event EventHandler<HydraFireshieldDomainBlockedEventArgs> HydraFireshieldDomainBlocked;

    public event EventHandler<SocketEventArgs> HydraSocketCreated;

    public event EventHandler<SocketEventArgs> HydraSocketClosed;

    public event EventHandler<DnsQueryEventArgs> DomainQueried;

    private readonly PipeNameProvider GetPipeName;
    private readonly ILogger Logger;

    private Task? LoopTask;
    private CancellationTokenSource? CancellationSource;
    private PipeClient? Pipe;

    /// <summary>
    /// Starts at 100, changes only through IncreaseReconnectDelay and ResetReconnectDelay, and
    /// never exceeds 10000.
    /// </summary>
    private int ReconnectDelay;
    private int FailedAttempts;

    public EventPipeClient(PipeNameProvider getPipeName)
    {
        CancellationSource = new CancellationTokenSource();
        ReconnectDelay = 100;
        GetPipeName = getPipeName;
    }

    public EventPipeClient(PipeNameProvider getPipeName, ILogger logger)
        : this(getPipeName)
    {
        Logger = logger;
    }

    public void Dispose()
    {
        // Stop runs first so the loop is cancelled and finished before Pipe is disposed.
        Stop();

        CancellationSource?.Dispose();
        CancellationSource = null;

        Pipe?.Dispose();
        Pipe = null;
    }

    public void Start()
    {
        // Only one loop may run at a time. Stop clears LoopTask, so Start can be called again
        // after it.
        if (LoopTask != null) {
            throw new InvalidOperationException(zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(348));
        }

        // Each run gets its own token source, because Stop disposes the previous one.
        CancellationSource = new CancellationTokenSource();
        LoopTask = Task.Run(RunLoop, CancellationSource.Token);
    }

    public void Stop()
    {
        if (LoopTask != null) {
            CancellationSource.Cancel();
            try {
                // Wait rethrows the loop's cancellation or failure as an AggregateException.
                // Swallowing it lets Stop always reach the cleanup below.
                LoopTask.Wait();
            } catch {
            }
        }

        LoopTask = null;

        CancellationSource?.Dispose();
        CancellationSource = null;
    }

    private void HandleEventResponse(EventResponse response)
    {
        try
        {
            // The confirmation is written before any handler runs. If writing fails, the failure
            // is only logged and the events are still raised.
            Pipe.WriteJson(new EventRequest
            {
                Confirm = new Events.ConfirmRequest(response.EventId)
            });
        }
        catch (Exception exception)
        {
            Logger?.LogError(exception, zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(382));
        }

        // One response can carry several payloads, raised in this fixed order. If a handler
        // throws, the remaining events for that response are skipped and a warning is logged.
        try
        {
            if (response.StateChanged != null) {
                StateChanged?.Invoke(this, new StateChangedEventArgs(response.StateChanged));
            }

            if (response.ErrorOccurred != null) {
                ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(response.ErrorOccurred));
            }

            if (response.TrafficChanged != null) {
                TrafficChanged?.Invoke(this, new TrafficChangedEventArgs(response.TrafficChanged));
            }

            if (response.ProcessExited != null) {
                ProcessExited?.Invoke(this, new ProcessExitedEventArgs(response.ProcessExited));
            }

            if (response.HydraProcessExiting != null) {
                HydraProcessExiting?.Invoke(this, new ProcessExitedEventArgs(response.HydraProcessExiting));
            }

            if (response.HydraUnsafeBlockedResource != null) {
                HydraUnsafeBlockedResource?.Invoke(this, new HydraUnsafeBlockedResourceEventArgs(response.HydraUnsafeBlockedResource));
            }

            if (response.HydraFireshieldDomainBlocked != null) {
                HydraFireshieldDomainBlocked?.Invoke(this, new HydraFireshieldDomainBlockedEventArgs(response.HydraFireshieldDomainBlocked));
            }

            if (response.HydraSocketCreated != null) {
                HydraSocketCreated?.Invoke(this, new SocketEventArgs(response.HydraSocketCreated));
            }

            if (response.HydraSocketClosed != null) {
                HydraSocketClosed?.Invoke(this, new SocketEventArgs(response.HydraSocketClosed));
            }

            if (response.DomainQueried != null) {
                DomainQueried?.Invoke(this, new DnsQueryEventArgs(response.DomainQueried));
            }
        }
        catch (Exception exception2)
        {
            Logger?.LogWarning(exception2, zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(510));
        }
    }

    private void IncreaseReconnectDelay()
    {
        FailedAttempts++;
        // The first ten failures keep the delay at 100. After that it doubles each time: failure
        // 11 gives 200, then 400, 800, 1600, 3200 and 6400, and failure 17 is capped at 10000
        // instead of 12800.
        if (FailedAttempts > 10 && ReconnectDelay < 10000) {
            ReconnectDelay = Math.Min(ReconnectDelay * 2, 10000);
        }
    }

    private void ResetReconnectDelay()
    {
        FailedAttempts = 0;
        // Clearing FailedAttempts means the next ten failures again keep the base delay before
        // doubling starts.
        ReconnectDelay = 100;
    }

    private Task RunLoop()
    {
        // The token is read when the loop starts running, so it belongs to the source that Start
        // just created.
        return RunAsync(CancellationSource.Token);
    }
}
