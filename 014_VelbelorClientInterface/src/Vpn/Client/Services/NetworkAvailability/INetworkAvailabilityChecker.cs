// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Services.NetworkAvailability
{
    public interface INetworkAvailabilityChecker
    {
        bool IsNetworkAvailable { get; }
    }
}
