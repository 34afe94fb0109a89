// Written for the callers in 014 (no file held it): whether a tunnel or dial-up (PPP) network
// interface is up on this machine.
using System.Linq;
using System.Net.NetworkInformation;

namespace Vpn.Client.Services.ActiveTunnelConnections
{
    public sealed class ActiveTunnelConnectionsChecker : IActiveTunnelConnectionsChecker
    {
        public bool HasActiveTunnelConnections =>
            NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
                networkInterface.OperationalStatus == OperationalStatus.Up
                && (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp));
    }
}
