/*
 * Holds the tunnel's current state and error, and passes tunnel notifications on to subscribers by
 * adding each event invocation to a shared background queue instead of raising it directly.
 * SetError and SetState work together. An error is recorded first and then forces the Disconnected
 * state. While a non-None error is held, only Disconnected is accepted as a new state. The Invoke
 * methods forward their events unchanged and do no state checks.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using UnifiedSDK.Core.RPC.Events;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    internal sealed class TunnelNotificationProxy : ITunnelNotifications
    {
        private readonly ILogger<TunnelNotificationProxy> logger;
        /// <summary>
        /// Every event is raised from a delegate handed to this queue, labelled with the event's
        /// name, so no handler runs inside these methods themselves.
        /// </summary>
        private readonly BackgroundQueue backgroundQueue;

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
        public OperationalError TunnelError { get; private set; }
        public string? TunnelErrorMessage { get; private set; }

        public TunnelNotificationProxy(ILogger<TunnelNotificationProxy> logger, BackgroundQueue backgroundQueue)
        {
            this.logger = logger;
            this.backgroundQueue = backgroundQueue;
        }

        /// <summary>
        /// The error currently held is copied into the args, so a state event carries whatever
        /// error was recorded before it.
        /// </summary>
        internal void SetState(object sender, OperationalState state, int virtualAdapterIndex, string? message = null)
            => SetState(sender, new StateChangedEventArgs(state, virtualAdapterIndex, this.TunnelError, message));

        internal void SetState(object sender, StateChangedEventArgs e)
        {
            // Repeated equal states are dropped. For example, if an error arrives while the state
            // is already Disconnected, no second StateChanged is queued.
            if (this.TunnelState == e.State) return;

            // do not report new states after error
            if (this.TunnelError != OperationalError.None && e.State is not OperationalState.TunnelDisconnected)
                return;

            // The property is updated before the event is queued, so readers see the new state
            // even before any handler has run.
            this.TunnelState = e.State;
            this.backgroundQueue.Add(() => this.StateChanged?.Invoke(sender, e), nameof(StateChanged));
        }

        /// <summary>
        /// Clearing goes through SetError, so it never raises ErrorOccurred but can still force
        /// Disconnected. If the error is already None with a null message, the call counts as a
        /// duplicate and does nothing.
        /// </summary>
        internal void ResetError()
            => SetError(this, OperationalError.None, null);

        internal void SetError(object sender, OperationalError error, string? message)
            => SetError(sender, new ErrorOccurredEventArgs(error, message));

        internal void SetError(object sender, ErrorOccurredEventArgs e)
        {
            // A duplicate needs both the code and the message to match. The same code with a
            // different message counts as new and is reported again.
            var duplicateError = this.TunnelError == e.Error && this.TunnelErrorMessage == e.Message;
            this.TunnelError = e.Error;
            this.TunnelErrorMessage = e.Message;
            if (duplicateError) return;

            if (e.Error != OperationalError.None)
            {
                // Only real errors are logged and raised. A reset to None skips both steps and
                // goes straight to the state change.
                logger.LogError($"Error notification: {e.Error}; {e.Message}");
                this.backgroundQueue.Add(() => this.ErrorOccurred?.Invoke(sender, e), nameof(ErrorOccurred));
            }

            // Every new error, including a reset to None, forces Disconnected. After a real
            // error this is the only state SetState still accepts, and the current error is passed
            // through in the event args.
            SetState(sender, OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, this.TunnelErrorMessage);
        }

        /// <summary>
        /// These forwarders queue their event even while an error is held.
        /// </summary>
        internal void InvokeFin(object sender)
            => this.backgroundQueue.Add(() => this.Fin?.Invoke(sender, EventArgs.Empty), nameof(Fin));

        internal void InvokeExiting(object sender, ProcessExitEventArgs e)
            => this.backgroundQueue.Add(() => this.Exiting?.Invoke(sender, e), nameof(Exiting));

        internal void InvokeExited(object sender, ProcessExitEventArgs e)
            => this.backgroundQueue.Add(() => this.Exited?.Invoke(sender, e), nameof(Exited));

        internal void InvokeSocketCreated(object sender, ValueEventArgs<SocketInfo> e)
            => this.backgroundQueue.Add(() => this.SocketCreated?.Invoke(sender, e), nameof(SocketCreated));

        internal void InvokeSocketClosed(object sender, ValueEventArgs<SocketInfo> e)
            => this.backgroundQueue.Add(() => this.SocketClosed?.Invoke(sender, e), nameof(SocketClosed));

        internal void InvokeTrafficChanged(object? sender, TrafficCountersEventArgs e)
            => this.backgroundQueue.Add(() => this.TrafficChanged?.Invoke(sender, e), nameof(TrafficChanged));

        internal void InvokeFireshieldDomainBlocked(object? sender, ValueEventArgs<long> e)
            => this.backgroundQueue.Add(() => this.FireshieldDomainBlocked?.Invoke(sender, e), nameof(FireshieldDomainBlocked));

        internal void InvokeFireshieldUnsafeResourceBlocked(object? sender, ValueEventArgs<HydraUnsafeBlockedResource> e)
            => this.backgroundQueue.Add(() => this.FireshieldUnsafeResourceBlocked?.Invoke(sender, e), nameof(FireshieldUnsafeResourceBlocked));
    }
}
