// Written for the callers in 014 (no file held it): whether any network connection is up.
using System.Net.NetworkInformation;

namespace Vpn.Client.Services.NetworkAvailability
{
    public sealed class NetworkAvailabilityChecker : INetworkAvailabilityChecker
    {
        public bool IsNetworkAvailable => NetworkInterface.GetIsNetworkAvailable();
    }
}
