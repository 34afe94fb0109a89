// Written for the callers in 014 (no file held it): the connection made at start, to the current
// location.
using System.Threading.Tasks;
using Foundation.Vpn;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.VirtualLocation;

namespace Vpn.Client.Services.ConnectOnAppLaunch
{
    public sealed class ConnectOnAppStartService : IConnectOnAppStartService
    {
        private readonly IConnectionService connectionService;
        private readonly IVirtualLocationService virtualLocationService;

        public ConnectOnAppStartService(IConnectionService connectionService, IVirtualLocationService virtualLocationService)
        {
            this.connectionService = connectionService;
            this.virtualLocationService = virtualLocationService;
        }

        public Task Connect() => connectionService.ConnectAsync(virtualLocationService.CurrentLocation, VpnConnectionReason.AutomaticOther);
    }
}
