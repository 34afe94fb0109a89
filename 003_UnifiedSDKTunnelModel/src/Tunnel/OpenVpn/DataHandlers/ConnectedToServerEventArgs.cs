/*
 * Event data carrying the server address reported when the OpenVPN tunnel reaches its connected
 * state; it is fixed at construction.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers
{
    internal sealed class ConnectedToServerEventArgs : EventArgs
    {
        internal ConnectedToServerEventArgs(string serverAddress)
        {
            ServerAddress = serverAddress;
        }

        public string ServerAddress { get; }
    }
}
