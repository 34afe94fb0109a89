/*
 * Exposes the event pipe as ten .NET events that forward straight to an EventPipeClient. The
 * client is created and started only by StartEventClient. Because each add and remove accessor
 * dereferences the current client, the order must be: construct, call StartEventClient, then
 * subscribe. Dispose releases that client once.
 */
using System;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model.EventArgs;

namespace UnifiedSDK.Core.RPC.Providers;

internal sealed class EventsProvider : IDisposable
{
    #region constructor

    internal EventsProvider(PipeOptions options, ILogger logger)
    {
        _pipeNameProvider = options.CreateEventPipeNameProvider();
        _logger = logger;
    }

    #endregion constructor

    #region events

    /// <summary>
    /// Handlers are stored on the client, not on this class, so they belong to whichever client was
    /// current when they were added.
    /// </summary>
    public event EventHandler<StateChangedEventArgs> StateChanged
    {
        add => _eventPipeClient.StateChanged += value;
        remove => _eventPipeClient.StateChanged -= value;
    }

    public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred
    {
        add => _eventPipeClient.ErrorOccurred += value;
        remove => _eventPipeClient.ErrorOccurred -= value;
    }

    public event EventHandler<TrafficChangedEventArgs> TrafficChanged
    {
        add => _eventPipeClient.TrafficChanged += value;
        remove => _eventPipeClient.TrafficChanged -= value;
    }

    public event EventHandler<ProcessExitedEventArgs> ProcessExited
    {
        add => _eventPipeClient.ProcessExited += value;
        remove => _eventPipeClient.ProcessExited -= value;
    }

    /// <summary>
    /// This event carries ProcessExitedEventArgs, the same argument type as ProcessExited.
    /// </summary>
    public event EventHandler<ProcessExitedEventArgs> HydraProcessExiting
    {
        add => _eventPipeClient.HydraProcessExiting += value;
        remove => _eventPipeClient.HydraProcessExiting -= value;
    }

    public event EventHandler<HydraUnsafeBlockedResourceEventArgs> HydraUnsafeBlockedResource
    {
        add => _eventPipeClient.HydraUnsafeBlockedResource += value;
        remove => _eventPipeClient.HydraUnsafeBlockedResource -= value;
    }

    public event EventHandler<HydraFireshieldDomainBlockedEventArgs> HydraFireshieldDomainBlocked
    {
        add => _eventPipeClient.HydraFireshieldDomainBlocked += value;
        remove => _eventPipeClient.HydraFireshieldDomainBlocked -= value;
    }

    public event EventHandler<SocketEventArgs> HydraSocketCreated
    {
        add => _eventPipeClient.HydraSocketCreated += value;
        remove => _eventPipeClient.HydraSocketCreated -= value;
    }

    public event EventHandler<SocketEventArgs> HydraSocketClosed
    {
        add => _eventPipeClient.HydraSocketClosed += value;
        remove => _eventPipeClient.HydraSocketClosed -= value;
    }

    public event EventHandler<DnsQueryEventArgs> DomainQueried
    {
        add => _eventPipeClient.DomainQueried += value;
        remove => _eventPipeClient.DomainQueried -= value;
    }

    #endregion events

    #region public methods

    public void Dispose()
    {
        // The _disposed flag turns repeated calls into no-ops. The null-conditional call covers a
        // provider whose client was never started.
        if (!_disposed)
        {
            _eventPipeClient?.Dispose();
            _disposed = true;
        }
    }

    #endregion public methods

    #region private members

    private readonly PipeNameProvider _pipeNameProvider;

    private readonly ILogger _logger;

    /// <summary>
    /// This field is null until StartEventClient runs and is reassigned on each call.
    /// </summary>
    private EventPipeClient _eventPipeClient;

    private bool _disposed;

    #endregion private members

    #region internal methods

    internal void StartEventClient()
    {
        // Each call builds a new client from the stored name provider and logger. Handlers added
        // earlier stay attached to the previous client.
        _eventPipeClient = new EventPipeClient(_pipeNameProvider, _logger);
        _eventPipeClient.Start();
    }

    #endregion internal methods
}
