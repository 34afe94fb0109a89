/*
 * Base for the concrete tunnels: it keeps the current state, error, error message and adapter
 * index, and raises the tunnel's events. Subclasses start and stop the tunnel and report changes
 * through the protected Invoke methods. The state properties are updated mostly by two private
 * handlers that the constructor attaches to the tunnel's own events, so raising an event is what
 * records the new value. UpdateTunnelState polls the subclass for a snapshot, compares it with the
 * stored values and raises at most one event per call. GetLastTunnelState rebuilds a snapshot from
 * stored values when polling fails.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Events;
using Socket = System.Net.Sockets.Socket;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Common to tunnels (OpenVpn, Psiphon, Wireguard etc).
    /// </summary>
    internal abstract class TunnelBase : ITunnel, ITunnelNotifications, IDisposable
    {
        internal const string ErrorGetConnectedServerInfo = "Failed to get connected server info";

        private bool disposedValue;

        /// <summary>
        /// Holds the adapter index reported with the last state change. Polling resets it to
        /// Unknown whenever the polled state is not Connected.
        /// </summary>
        public int TunnelAdapterIndex { get; private set; } = (int) NetworkInterfaceIndex.Unknown;

        public abstract string ProcessPath { get; }

        public abstract string AdapterName { get; }

        public abstract string VpnServiceName { get; }

        public abstract Task StartVpn(IStartTunnelParameters parameters, CancellationToken token);

        public abstract Task StopVpn();

        public abstract Task StopVpn(OperationalError errorCode, string errorMessage);

        public abstract ISessionInfo GetSessionInfo();

        public abstract ProvidedServer GetConnectedServerInfo();

        public abstract string GetConnectionLog();

        public abstract Socket CreateProtectedSocket();

        public abstract void ReleaseProtectedSocket(Socket socket);

        public abstract void ForceStop();

        protected abstract StateChangedEventArgs OnUpdateTunnelState();

        /// <summary>
        /// The internal handlers are attached here, before any outside subscriber can attach.
        /// Delegates run in subscription order, so TunnelState and TunnelError are already updated
        /// when outside handlers see an event.
        /// </summary>
        protected TunnelBase()
        {
            this.StateChanged += this.StateChangedInternal;
            this.ErrorOccurred += this.ErrorOccurredInternal;
        }

        public event EventHandler<StateChangedEventArgs>? StateChanged;

        public event EventHandler<ErrorOccurredEventArgs>? ErrorOccurred;

        public event EventHandler? Fin;

        public event EventHandler<ProcessExitEventArgs>? Exiting;

        public event EventHandler<ProcessExitEventArgs>? Exited;

        public event EventHandler<ValueEventArgs<SocketInfo>>? SocketCreated;

        public event EventHandler<ValueEventArgs<SocketInfo>>? SocketClosed;

        public event EventHandler<TrafficCountersEventArgs>? TrafficChanged;

        public event EventHandler<ValueEventArgs<long>>? FireshieldDomainBlocked;

        public event EventHandler<ValueEventArgs<HydraUnsafeBlockedResource>>? FireshieldUnsafeResourceBlocked;

        public OperationalState TunnelState { get; private set; }

        /// <summary>
        /// True for every state except Idle and Disconnected, so connecting and stopping states
        /// count as running.
        /// </summary>
        public bool IsRunning => this.TunnelState is not OperationalState.TunnelIdle and not OperationalState.TunnelDisconnected;

        public OperationalError TunnelError { get; private set; }

        public string? TunnelErrorMessage { get; private set; }

        /// <summary>
        /// The last event args passed to InvokeStateChanged, whether or not they were raised.
        /// GetLastTunnelState reads its adapter index and message from here.
        /// </summary>
        protected StateChangedEventArgs? LastState { get; private set; }

        /// <summary>
        /// Restarted on each state change made through the state-and-index overload, so it measures
        /// time spent in the current state.
        /// </summary>
        protected Stopwatch LastStateChanged { get; } = new Stopwatch();

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Polls the subclass for a snapshot and returns it. If the subclass throws, the stored
        /// snapshot from GetLastTunnelState is returned instead, so callers never see the
        /// exception.
        /// </summary>
        public StateChangedEventArgs UpdateTunnelState()
        {
            try
            {
                var tunnelState = this.OnUpdateTunnelState();

                if (tunnelState.State != OperationalState.TunnelConnected)
                    this.TunnelAdapterIndex = (int)NetworkInterfaceIndex.Unknown;

                // An error change wins over a state change. For example, if the poll returns
                // Disconnected with a new error, only ErrorOccurred fires on this call. The state
                // change can be picked up by a later poll once the errors match.
                if (this.TunnelError != tunnelState.Error)
                    this.InvokeErrorOccurred(new ErrorOccurredEventArgs(tunnelState.Error, tunnelState.Message));
                else if (this.TunnelState != tunnelState.State)
                    this.InvokeStateChanged(tunnelState);

                return tunnelState;
            }
            catch
            {
                return this.GetLastTunnelState();
            }
        }

        public StateChangedEventArgs GetLastTunnelState()
        {
            // The adapter index comes from LastState if one exists, otherwise from the property.
            // The message is kept only when LastState's error equals the current error. For
            // example, a later error with an older None state gives a null message.
            OperationalState state = this.TunnelState;

            (int adapterIndex, OperationalError error, string? errorMessage) lastTunnelState = (this.LastState?.TunnelAdapterIndex ?? this.TunnelAdapterIndex, this.TunnelError,
                this.LastState?.Error == this.TunnelError ? this.LastState?.Message : null);

            return new StateChangedEventArgs(state, lastTunnelState.adapterIndex, lastTunnelState.error, lastTunnelState.errorMessage);
        }

        /// <summary>
        /// disposedValue makes repeat calls do nothing. Once the internal handlers are detached,
        /// raising events no longer updates TunnelState, TunnelError or TunnelErrorMessage.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.LastStateChanged.Stop();
                    this.StateChanged -= this.StateChangedInternal;
                    this.ErrorOccurred -= this.ErrorOccurredInternal;
                }

                this.disposedValue = true;
            }
        }

        protected void InvokeStateChanged(StateChangedEventArgs e)
        {
            this.LastState = e;

            // A quiet return to Idle without an error is not announced, so subscribers are not
            // told about a normal stop through this path; the state is still taken.
            if (this.TunnelState != OperationalState.TunnelIdle && e.State == OperationalState.TunnelIdle && this.TunnelError == OperationalError.None)
            {
                this.TunnelState = e.State;
                return;
            }

            this.StateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Records a new state and raises it. A repeated state is ignored. While an error is
        /// recorded, only a move to Idle gets through, so an error freezes the state until the
        /// tunnel goes idle.
        /// </summary>
        protected void InvokeStateChanged(OperationalState state, int virtualAdapterIndex, OperationalError error = OperationalError.None, string? message = null)
        {
            if (state == this.TunnelState || (this.TunnelError != OperationalError.None && state != OperationalState.TunnelIdle))
                return;

            // The state and index are set before raising, so GetLastTunnelState and IsRunning
            // already reflect the new state inside handlers.
            this.TunnelState = state;
            this.TunnelAdapterIndex = virtualAdapterIndex;

            this.LastStateChanged.Restart();
            this.InvokeStateChanged(new StateChangedEventArgs(state, virtualAdapterIndex, error, message));
        }

        protected void InvokeErrorOccurred(ErrorOccurredEventArgs e)
        {
            // Set before the event is raised as well as by the internal handler, so TunnelError is
            // correct even after Dispose has detached that handler.
            this.TunnelError = e.Error;

            this.ErrorOccurred?.Invoke(this, e);
        }

        protected void InvokeErrorOccurred(OperationalError error, string message)
        {
            this.InvokeErrorOccurred(new ErrorOccurredEventArgs(error, message));
        }

        protected void InvokeFin()
        {
            this.Fin?.Invoke(this, EventArgs.Empty);
        }

        protected void InvokeExiting(int exitCode)
        {
            this.Exiting?.Invoke(this, new ProcessExitEventArgs(exitCode));
        }

        protected void InvokeExited(int exitCode)
        {
            this.Exited?.Invoke(this, new ProcessExitEventArgs(exitCode));
        }

        protected void InvokeSocketCreated(SocketInfo socket)
        {
            this.SocketCreated?.Invoke(this, new ValueEventArgs<SocketInfo>(socket));
        }

        protected void InvokeSocketClosed(SocketInfo socket)
        {
            this.SocketClosed?.Invoke(this, new ValueEventArgs<SocketInfo>(socket));
        }

        protected void InvokeTrafficChanged(TrafficCountersEventArgs e)
        {
            this.TrafficChanged?.Invoke(this, e);
        }

        protected void InvokeTrafficChanged(TrafficCounters counters)
        {
            this.InvokeTrafficChanged(new TrafficCountersEventArgs(counters));
        }

        protected void InvokeFireshieldDomainBlocked(long count)
        {
            this.FireshieldDomainBlocked?.Invoke(this, new ValueEventArgs<long>(count));
        }

        protected void InvokeFireshieldUnsafeResourceBlocked(HydraUnsafeBlockedResource resource)
        {
            this.FireshieldUnsafeResourceBlocked?.Invoke(this, new ValueEventArgs<HydraUnsafeBlockedResource>(resource));
        }

        private void StateChangedInternal(object? sender, StateChangedEventArgs e)
        {
            this.TunnelState = e.State;
        }

        /// <summary>
        /// The only place TunnelErrorMessage is set, so the message stays stale after Dispose.
        /// </summary>
        private void ErrorOccurredInternal(object? sender, ErrorOccurredEventArgs e)
        {
            this.TunnelError = e.Error;
            this.TunnelErrorMessage = e.Message;
        }
    }
}
