/*
 * Serves events over a named pipe to any number of clients. Start launches two background loops
 * that share one cancellation token. Accept creates a server instance for each connection, checks
 * the client through the validator, reads the client's handshake, answers it and adds the client
 * to the shared list. SendEvents drains the channel that Send fills and writes each event to a
 * snapshot of that list, waiting for each client's confirmation before moving to the next. The
 * list is guarded by locking on itself, and Stop cancels both loops and disposes every listed
 * client.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Service.Model.RPC
{
    /// <summary>
    /// Pushes events to every client of the event pipe. A client opens with a handshake; then each
    /// event carries its id and is sent to the next client only after this one confirmed that id.
    /// </summary>
    internal class EventPipe : IDisposable
    {
        /// <summary>
        /// Size in bytes of both the input and the output buffer of each server instance.
        /// </summary>
        private const int BUFFERSIZE = 1024;
        /// <summary>
        /// Timeout for the handshake and for each confirmation, in milliseconds.
        /// </summary>
        private const int PipeTimeout = 3000;

        private readonly ILogger logger;
        private readonly PipeClientSecurityValidator pipeClientSecurityValidator;
        /// <summary>
        /// Shared by Accept, SendEvents and Stop; every access locks on the list itself.
        /// </summary>
        private readonly List<PipeHelper<NamedPipeServerStream>> clients = [];
        /// <summary>
        /// Unbounded and never completed here, so TryWrite in Send always accepts the event; events
        /// wait here until SendEvents reads them, even before Start.
        /// </summary>
        private readonly Channel<EventResponse> events = Channel.CreateUnbounded<EventResponse>();
        /// <summary>
        /// Null before Start and after Stop; one source per Start, shared by both background loops.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;

        public EventPipe(ILogger<EventPipe> logger, PipeClientSecurityValidator pipeClientSecurityValidator)
        {
            this.logger = logger;
            this.pipeClientSecurityValidator = pipeClientSecurityValidator;
        }

        /// <summary>
        /// Format of the events; the library's client reads JSON.
        /// </summary>
        public MessageFormat MessageFormat { get; set; } = MessageFormat.JSON;

        public void Start(string pipeName)
        {
            // Stopping first cancels the loops and drops the clients of any earlier Start, so a
            // second Start does not leave two accept loops on the same pipe.
            Stop();
            cancellationTokenSource = new();
            var token = cancellationTokenSource.Token;
            // Fire-and-forget: both loops run until the token is cancelled, and their tasks are
            // not kept.
            _ = Task.Run(() => Accept(pipeName, token), token);
            _ = Task.Run(() => SendEvents(token), token);
        }

        public void Stop()
        {
            // Cancelling before disposing lets the running loops see the stop; queued events stay
            // in the channel for the next Start.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            lock (clients)
            {
                clients.ForEach(client => client.Dispose());
                clients.Clear();
            }
        }

        /// <summary>
        /// Queues the event; with no client connected it is dropped when its turn comes.
        /// </summary>
        public void Send(EventResponse eventResponse)
        {
            events.Writer.TryWrite(eventResponse);
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Accept(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // A new server instance for each client; MaxAllowedServerInstances lets listed
                // clients keep the same pipe name while this loop waits for the next one.
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous, BUFFERSIZE, BUFFERSIZE);
                try
                {
                    await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                    // Checked before anything is read, so a rejected process never gets the
                    // handshake answer.
                    if (!pipeClientSecurityValidator.IsClientAllowedToConnect(pipe))
                    {
                        logger.LogError("Event pipe client is not allowed to connect. Disconnecting.");
                        pipe.Dispose();
                        continue;
                    }

                    var client = new PipeHelper<NamedPipeServerStream>(pipe, PipeTimeout, PipeTimeout);
                    // The handshake text is only logged and any content is accepted, but it must
                    // arrive within PipeTimeout or the general catch below drops the pipe.
                    var handshake = await client.ReadAsync(token, PipeTimeout).ConfigureAwait(false);
                    logger.LogDebug("Event pipe client connected: " + handshake);
                    // The client is listed only after the OK answer is written, so events never
                    // reach it before its handshake answer.
                    client.Write(Serialize(new EventResponse { Handshake = MethodResponse.OK }));
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    pipe.Dispose();
                }
                catch (Exception ex)
                {
                    // Failures other than a stop drop only this pipe; the loop then goes on to
                    // accept the next client.
                    logger.LogDebug(ex, "Event pipe handshake failed.");
                    pipe.Dispose();
                }
            }
        }

        private async Task SendEvents(CancellationToken token)
        {
            try
            {
                await foreach (var eventResponse in events.Reader.ReadAllAsync(token).ConfigureAwait(false))
                {
                    PipeHelper<NamedPipeServerStream>[] receivers;
                    lock (clients)
                    {
                        // A snapshot taken under the lock, so clients can be added or removed
                        // while this event is delivered; a client added meanwhile gets only later
                        // events.
                        receivers = [.. clients];
                    }

                    var message = Serialize(eventResponse);
                    foreach (var client in receivers)
                    {
                        try
                        {
                            client.Write(message);
                            // Each confirmation gets its own PipeTimeout window, linked to the
                            // stop token so Stop still ends the wait.
                            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
                            timeout.CancelAfter(PipeTimeout);
                            var confirm = await client.ReadFromJsonAsync<EventRequest>(timeout.Token).ConfigureAwait(false);
                            // A wrong or missing id only logs a warning and the client stays
                            // listed; for example, event 5 confirmed as 4 is logged and delivery
                            // moves on.
                            if (confirm?.Confirm?.EventId != eventResponse.EventId)
                            {
                                logger.LogWarning($"Event {eventResponse.EventId} confirmed as '{confirm?.Confirm?.EventId}'.");
                            }
                        }
                        catch (OperationCanceledException) when (token.IsCancellationRequested)
                        {
                            // On stop, delivery ends at once; clients later in the snapshot do not
                            // get this event.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // A client that cannot take or confirm an event is dropped; it reconnects by itself.
                            logger.LogDebug(ex, "Event pipe client dropped.");
                            lock (clients)
                            {
                                clients.Remove(client);
                            }
                            client.Dispose();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // stop signal
            }
        }

        /// <summary>
        /// MessageFormat is read at each call, so a change applies to the next event and the next
        /// handshake answer.
        /// </summary>
        private string Serialize(EventResponse eventResponse)
        {
            return MessageFormat == MessageFormat.XML ? XmlHelper.SerializeObject(eventResponse) : JsonHelper.SerializeObject(eventResponse);
        }
    }
}
