// Written for the callers in 014 (no file held it): whether another VPN tunnel is up on this machine.
namespace Vpn.Client.Services.ActiveTunnelConnections
{
    public interface IActiveTunnelConnectionsChecker
    {
        bool HasActiveTunnelConnections { get; }
    }
}
