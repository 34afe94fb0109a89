/*
 * Starts and stops tunnels in blocking and Task-based pairs, and reports interface indexes, the
 * process path and the tunnel state. ConnectionAttemptAvailable pairs with the
 * IsConnectionAttemptAvailable property.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public interface ITunnelProvider
    {
        event EventHandler ConnectionAttemptAvailable;

        bool IsConnectionAttemptAvailable { get; }

        int PrimaryNetworkInterfaceIndex { get; }

        int TunnelNetworkInterfaceIndex { get; }

        string ProcessPath { get; }

        void ResetState();

        /// <summary>
        /// StartTunnel returns ISessionInfo directly, and StartTunnelAsync wraps the same type in a
        /// Task.
        /// </summary>
        ISessionInfo StartTunnel(IStartTunnelParameters parameters, CancellationToken token);

        Task<ISessionInfo> StartTunnelAsync(IStartTunnelParameters parameters, CancellationToken token);

        /// <summary>
        /// Both stop variants take the same keepKillSwitchEnabled flag.
        /// </summary>
        void StopTunnel(bool keepKillSwitchEnabled);

        Task StopTunnelAsync(bool keepKillSwitchEnabled);

        Socket CreateProtectedSocket();

        void ReleaseProtectedSocket(Socket socket);

        ProvidedServer GetConnectedServerInfo();

        StateChangedEventArgs GetTunnelState();
    }
}
