/*
 * Keeps a background connection to the event pipe server and turns each message it receives into a
 * .NET event. Start runs Communicate on a pool task. Communicate connects, sends a handshake, then
 * reads JSON EventResponse messages until it is cancelled or the pipe fails, and reconnects after
 * a delay that grows with repeated failures. ProcessEventMessage acknowledges each message with a
 * confirmation carrying its EventId before raising the matching events. Start and Stop share
 * lockObject, tokenSource and eventReaderTask, and Dispose calls Stop before releasing the pipe.
 */
#pragma warning disable CS1591

using System;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model.EventArgs;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.RPC
{
    internal sealed class EventPipeClient : IDisposable
    {
        /// <summary>
        /// Timeouts in milliseconds. ReadTimeout and WriteTimeout are handed to each PipeClient
        /// that Communicate creates, ConnectionTimeout bounds Connect, and ReadHandshakeTimeout
        /// applies only to the handshake reply.
        /// </summary>
        private const int ConnectionTimeout = 500;
        private const int WriteTimeout = 300;
        private const int ReadHandshakeTimeout = 300;
        private const int ReadTimeout = 1500;
        /// <summary>
        /// Bounds of the reconnect delay in milliseconds; UpdateRetryDelay doubles toward the upper
        /// bound and ResetDelay returns to the lower.
        /// </summary>
        private const int MinRetryDelayMs = 100;
        private const int MaxRetryDelayMs = 10000;

        /// <summary>
        /// Called on every connection attempt, so a name read from the registry is looked up again
        /// on each reconnect.
        /// </summary>
        private readonly PipeNameProvider getPipeName;
        private readonly ILogger logger;
        /// <summary>
        /// Serializes Start and Stop so the reader task and its token source are created and torn
        /// down as a pair.
        /// </summary>
        private readonly object lockObject = new object();
        private Task eventReaderTask;
        /// <summary>
        /// Replaced on every connection attempt, and also used by ProcessEventMessage to send
        /// confirmations back on the same pipe.
        /// </summary>
        private PipeClient eventClient;
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Failures since the last successful event read; a successful connect or handshake alone
        /// does not reset it.
        /// </summary>
        private int retryCount;
        private int retryDelayMs = MinRetryDelayMs;

        public EventPipeClient(PipeNameProvider getPipeName)
        {
            this.getPipeName = getPipeName;
        }

        public EventPipeClient(PipeNameProvider getPipeName, ILogger logger)
            : this(getPipeName)
        {
            this.logger = logger;
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;
        public event EventHandler<TrafficChangedEventArgs> TrafficChanged;
        public event EventHandler<ProcessExitedEventArgs> ProcessExited;
        public event EventHandler<ProcessExitedEventArgs> HydraProcessExiting;
        public event EventHandler<SocketEventArgs> HydraSocketCreated;
        public event EventHandler<SocketEventArgs> HydraSocketClosed;
        public event EventHandler<DnsQueryEventArgs> DomainQueried;
        public event EventHandler<HydraUnsafeBlockedResourceEventArgs> HydraUnsafeBlockedResource;
        public event EventHandler<HydraFireshieldDomainBlockedEventArgs> HydraFireshieldDomainBlocked;

        /// <summary>
        /// Stop leaves tokenSource null, so the pipe client is what remains to release here.
        /// </summary>
        public void Dispose()
        {
            Stop();
            tokenSource?.Dispose();
            tokenSource = null;
            eventClient?.Dispose();
            eventClient = null;
        }

        /// <summary>
        /// Throws while a reader task exists, so a started client must be stopped before it can
        /// start again. Stop clears eventReaderTask to allow this. A new CancellationTokenSource is
        /// made each time because Stop disposes the previous one.
        /// </summary>
        public void Start()
        {
            lock (lockObject)
            {
                if (eventReaderTask != null)
                {
                    throw new InvalidOperationException("Already started");
                }

                tokenSource = new CancellationTokenSource();

                eventReaderTask = Task.Run(
                    () =>
                    {
                        return this.Communicate(tokenSource.Token);
                    },
                    tokenSource.Token);

                logger?.LogDebug("EventClient listening thread started.");
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                if (eventReaderTask != null)
                {
                    // Cancellation ends the reader at its next read or retry delay. Wait then
                    // rethrows that end as an exception, which is swallowed so Stop returns
                    // normally.
                    tokenSource.Cancel();

                    try
                    {
                        eventReaderTask.Wait();
                    }
                    catch
                    {
                    }
                }

                // Reset even when no task ran, so Stop can be called before Start or more than
                // once.
                eventReaderTask = null;
                tokenSource?.Dispose();
                tokenSource = null;

                logger?.LogDebug("EventClient listening thread stopped.");
            }
        }

        /// <summary>
        /// Each pass of the outer loop is one connection. A failure in connect, handshake write or
        /// handshake read lands in the outer catch, raises the retry delay, and falls through to
        /// the delay before the next attempt.
        /// </summary>
        private async Task Communicate(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    this.eventClient =
                        new PipeClient(this.getPipeName(), ReadTimeout, WriteTimeout);
                    this.eventClient.Connect(ConnectionTimeout);
                    // PipeHelper.ReadAsync waits for the pipe to drain first, so the handshake
                    // reply is read only after the server has taken this message.
                    this.eventClient.WriteMessage("Handshake");

                    string msg =
                        await this.eventClient.ReadAsync(null, ReadHandshakeTimeout)
                            .ConfigureAwait(false);

                    while (!token.IsCancellationRequested)
                    {
                        EventResponse res = null;
                        try
                        {
                            // A successful read shows the link works, so the delay drops back to
                            // 100 ms before dispatch. Handlers run synchronously on this reader
                            // task, so the next read waits until every handler for this message
                            // returns.
                            res = await this.eventClient.ReadFromJsonAsync<EventResponse>(token)
                                      .ConfigureAwait(false);
                            this.ResetDelay();
                            this.ProcessEventMessage(res);
                        }
                        catch (OperationCanceledException)
                        {
                            // Break out from the while loop, if it was a OperationCanceledException thrown.
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Any other read failure ends this connection. The finally block
                            // disposes the client, and a new one is opened after the delay.
                            this.UpdateRetryDelay();
                            this.logger?.LogError(ex, "Disconnected from EventPipeServer");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.UpdateRetryDelay();
                    this.logger?.LogError(ex, "Cannot connect to EventPipeServer");
                }
                finally
                {
                    this.eventClient?.Dispose();
                }

                // Once the token is cancelled this throws TaskCanceledException, which ends
                // Communicate; this is the usual way the task Stop waits on finishes.
                await Task.Delay(this.retryDelayMs, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The confirmation is sent first and a failure to send it is only logged, so the events
        /// are still raised even when the server cannot be told they arrived.
        /// </summary>
        private void ProcessEventMessage(EventResponse res)
        {
            try
            {
                this.eventClient.WriteJson(
                    new EventRequest { Confirm = new ConfirmRequest(res.EventId) });
            }
            catch (Exception ex)
            {
                this.logger?.LogError(ex, "[ProcessEventMessage] cannot send received event confirmation.");
            }

            try
            {
                // Every non-null field raises its own event in this fixed order, so one message
                // can fire several events. An exception from a handler skips the remaining events
                // of this message and is logged as a warning, while the reader keeps running.
                if (res.StateChanged != null)
                {
                    this.StateChanged?.Invoke(this, new StateChangedEventArgs(res.StateChanged));
                }

                if (res.ErrorOccurred != null)
                {
                    this.ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(res.ErrorOccurred));
                }

                if (res.TrafficChanged != null)
                {
                    this.TrafficChanged?.Invoke(this, new TrafficChangedEventArgs(res.TrafficChanged));
                }

                if (res.ProcessExited != null)
                {
                    this.ProcessExited?.Invoke(this, new ProcessExitedEventArgs(res.ProcessExited));
                }

                if (res.HydraProcessExiting != null)
                {
                    this.HydraProcessExiting?.Invoke(
                        this,
                        new ProcessExitedEventArgs(res.HydraProcessExiting));
                }

                if (res.HydraSocketCreated != null)
                {
                    this.HydraSocketCreated?.Invoke(
                        this,
                        new SocketEventArgs(res.HydraSocketCreated));
                }

                if (res.HydraSocketClosed != null)
                {
                    this.HydraSocketClosed?.Invoke(
                        this,
                        new SocketEventArgs(res.HydraSocketClosed));
                }

                if (res.DomainQueried != null)
                {
                    this.DomainQueried?.Invoke(this, new DnsQueryEventArgs(res.DomainQueried));
                }

                if (res.HydraUnsafeBlockedResource != null)
                {
                    this.HydraUnsafeBlockedResource?.Invoke(
                        this,
                        new HydraUnsafeBlockedResourceEventArgs(res.HydraUnsafeBlockedResource));
                }

                if (res.HydraFireshieldDomainBlocked != null)
                {
                    this.HydraFireshieldDomainBlocked?.Invoke(
                        this,
                        new HydraFireshieldDomainBlockedEventArgs(res.HydraFireshieldDomainBlocked));
                }
            }
            catch (Exception ex)
            {
                this.logger?.LogWarning(ex, "Unhandled Exception occurred in one of the SDK event handlers.");
            }
        }

        /// <summary>
        /// The first 10 failures keep the delay at 100 ms. From the 11th failure on, each one
        /// doubles it: 200, 400, 800, 1600, 3200, 6400, and then 10000 at the 17th, where Math.Min
        /// caps 12800.
        /// </summary>
        private void UpdateRetryDelay()
        {
            this.retryCount++;
            if (this.retryCount > 10 && this.retryDelayMs < MaxRetryDelayMs)
            {
                this.retryDelayMs = Math.Min(this.retryDelayMs * 2, MaxRetryDelayMs);
            }
        }

        private void ResetDelay()
        {
            this.retryCount = 0;
            this.retryDelayMs = MinRetryDelayMs;
        }
    }
}
