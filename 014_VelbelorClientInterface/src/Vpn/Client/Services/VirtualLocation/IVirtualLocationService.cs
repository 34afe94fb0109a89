// Written for the callers in 014 (no file held it): the VPN's locations, the chosen one, and the locations free users
// may pick and the quick picks (location codes).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Vpn;

namespace Vpn.Client.Services.VirtualLocation
{
    public interface IVirtualLocationService
    {
        VpnLocation CurrentLocation { get; set; }

        event EventHandler<ValueEventArgs<VpnLocation>> CurrentLocationChanged;

        IReadOnlyCollection<VpnLocation> AvailableLocations { get; }

        event EventHandler<ValueEventArgs<IReadOnlyCollection<VpnLocation>>> AvailableLocationsChanged;

        Task<ICollection<VpnLocation>> GetFreeLocationsAsync();

        Task<IEnumerable<string>> GetQuickLocations();
    }
}
