namespace UnifiedSDK.Core.RPC.Providers
{
    using Microsoft.Extensions.Logging;
    using System;
    using UnifiedSDK.Core.Model;

    using EventArgs = UnifiedSDK.Core.Model.EventArgs;

    /// <summary>
    /// Provides vpn and firewall events.
    /// </summary>
    internal sealed class EventsProvider : IDisposable
    {
        private readonly PipeNameProvider getEventPipeName;

        private readonly ILogger logger;
        /// <summary>
        /// Created in the constructor but does not listen until StartEventClient is called.
        /// </summary>
        private readonly EventPipeClient eventClient;
        /// <summary>
        /// Guards Dispose so the event client is disposed only once, however often Dispose is
        /// called.
        /// </summary>
        private bool disposeValue;

        internal EventsProvider(PipeOptions options, ILogger logger)
        {
            this.getEventPipeName = options.CreateEventPipeNameProvider();
            this.logger = logger;
            this.eventClient = new EventPipeClient(this.getEventPipeName, this.logger);
        }

        #region Public events

        /// <summary>
        /// Occurs when state of vpn has been changed.
        /// </summary>
        public event EventHandler<EventArgs.StateChangedEventArgs> StateChanged
        {
            // Handlers are attached straight to the event client, so adding or removing one here
            // is the same as doing it on the client and survives stop and start.
            add { this.eventClient.StateChanged += value; }
            remove { this.eventClient.StateChanged -= value; }
        }

        /// <summary>
        /// Occurs when there was an error while opening vpn tunnel.
        /// </summary>
        public event EventHandler<EventArgs.ErrorOccurredEventArgs> ErrorOccurred
        {
            add { this.eventClient.ErrorOccurred += value; }
            remove { this.eventClient.ErrorOccurred -= value; }
        }

        /// <summary>
        /// Occurs when there is a change in network traffic amount.
        /// </summary>
        public event EventHandler<EventArgs.TrafficChangedEventArgs> TrafficChanged
        {
            add { this.eventClient.TrafficChanged += value; }
            remove { this.eventClient.TrafficChanged -= value; }
        }

        /// <summary>
        /// Occurs when a process has exited.
        /// </summary>
        public event EventHandler<EventArgs.ProcessExitedEventArgs> ProcessExited
        {
            add { this.eventClient.ProcessExited += value; }
            remove { this.eventClient.ProcessExited -= value; }
        }

        /// <summary>
        /// Occurs when a process is exiting.
        /// </summary>
        public event EventHandler<EventArgs.ProcessExitedEventArgs> HydraProcessExiting
        {
            add { this.eventClient.HydraProcessExiting += value; }
            remove { this.eventClient.HydraProcessExiting -= value; }
        }

        /// <summary>
        /// Occurs when an application creates a new socket.
        /// </summary>
        public event EventHandler<EventArgs.SocketEventArgs> HydraSocketCreated
        {
            add { this.eventClient.HydraSocketCreated += value; }
            remove { this.eventClient.HydraSocketCreated -= value; }
        }

        /// <summary>
        /// Occurs when an application closes the socket.
        /// </summary>
        public event EventHandler<EventArgs.SocketEventArgs> HydraSocketClosed
        {
            add { this.eventClient.HydraSocketClosed += value; }
            remove { this.eventClient.HydraSocketClosed -= value; }
        }

        /// <summary>
        /// Occurs when an application generates dns query.
        /// </summary>
        public event EventHandler<EventArgs.DnsQueryEventArgs> DomainQueried
        {
            add { this.eventClient.DomainQueried += value; }
            remove { this.eventClient.DomainQueried -= value; }
        }

        /// <summary>
        /// Occurs when fireshield blocked an unsafe resource.
        /// </summary>
        public event EventHandler<EventArgs.HydraUnsafeBlockedResourceEventArgs> HydraUnsafeBlockedResource
        {
            add { this.eventClient.HydraUnsafeBlockedResource += value; }
            remove { this.eventClient.HydraUnsafeBlockedResource -= value; }
        }

        /// <summary>
        /// Occurs when the count of domains fireshield blocked changes.
        /// </summary>
        public event EventHandler<EventArgs.HydraFireshieldDomainBlockedEventArgs> HydraFireshieldDomainBlocked
        {
            add { this.eventClient.HydraFireshieldDomainBlocked += value; }
            remove { this.eventClient.HydraFireshieldDomainBlocked -= value; }
        }

        #endregion

        public void Dispose()
        {
            // A second call does nothing; Start and Stop are not guarded and still reach the
            // client after disposal.
            if (!this.disposeValue)
            {
                this.eventClient.Dispose();
                this.disposeValue = true;
            }
        }

        /// <summary>
        /// Subscribing before this call is fine, since events only flow once the client has
        /// started.
        /// </summary>
        internal void StartEventClient()
        {
            this.eventClient.Start();
        }

        internal void StopEventClient()
        {
            this.eventClient.Stop();
        }
    }
}
