/*
 * Defines the tunnel contract in two layers. ITunnelNotifications carries events for errors,
 * process exit, blocked domains and resources, socket creation and closing, state and traffic,
 * along with the current state and error. ITunnel adds identity values, start and stop, session
 * and server info, protected sockets and disposal.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public interface ITunnelNotifications
    {
        event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        event EventHandler<ProcessExitEventArgs> Exited;

        event EventHandler<ValueEventArgs<long>> FireshieldDomainBlocked;

        event EventHandler<ValueEventArgs<Core.RPC.Events.HydraUnsafeBlockedResource>> FireshieldUnsafeResourceBlocked;

        event EventHandler<ProcessExitEventArgs> Exiting;

        event EventHandler Fin;

        event EventHandler<ValueEventArgs<SocketInfo>> SocketClosed;

        event EventHandler<ValueEventArgs<SocketInfo>> SocketCreated;

        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<TrafficCountersEventArgs> TrafficChanged;

        OperationalError TunnelError { get; }

        string TunnelErrorMessage { get; }

        OperationalState TunnelState { get; }
    }

    public interface ITunnel : ITunnelNotifications, IDisposable
    {
        string ProcessPath { get; }

        string AdapterName { get; }

        string VpnServiceName { get; }

        int TunnelAdapterIndex { get; }

        /// <summary>
        /// StartVpn takes a CancellationToken, while neither StopVpn overload takes one.
        /// </summary>
        Task StartVpn(IStartTunnelParameters parameters, CancellationToken token);

        Task StopVpn();

        /// <summary>
        /// Is a second stop overload that carries an OperationalError and a message; the
        /// parameterless overload passes neither.
        /// </summary>
        Task StopVpn(OperationalError errorCode, string errorMessage);

        ISessionInfo GetSessionInfo();

        string GetConnectionLog();

        ProvidedServer GetConnectedServerInfo();

        Socket CreateProtectedSocket();

        void ReleaseProtectedSocket(Socket socket);

        /// <summary>
        /// Unlike the StopVpn overloads, ForceStop is synchronous and returns nothing to await.
        /// </summary>
        void ForceStop();

        /// <summary>
        /// Returns a StateChangedEventArgs, the same type that the StateChanged event delivers.
        /// </summary>
        StateChangedEventArgs UpdateTunnelState();
    }
}
