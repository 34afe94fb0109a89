// Written for the callers in 014 (no file held it): connects the VPN to a location and disconnects it; DisconnectAsync
// answers whether the VPN was disconnected.
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Vpn;

namespace Vpn.Client.Services.Connection
{
    public interface IConnectionService
    {
        Task ConnectAsync(VpnLocation location, Reason reason);

        Task<bool> DisconnectAsync(Reason reason);
    }
}
