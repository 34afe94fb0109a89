/*
 * The immutable outcome of one network check: which test ran, whether it passed, and an error text
 * or null.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    public sealed class NetworkAvailabilityTestResult
    {
        public NetworkAvailabilityTestResult(NetworkAvailabilityTestType type, bool isAvailable, string? error)
        {
            Type = type;
            IsAvailable = isAvailable;
            Error = error;
        }

        public NetworkAvailabilityTestType Type { get; }

        public bool IsAvailable { get; }

        public string? Error { get; }
    }
}
