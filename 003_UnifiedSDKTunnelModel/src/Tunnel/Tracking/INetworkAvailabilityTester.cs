/*
 * An asynchronous network check that yields a time in seconds plus the result of each test.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    public interface INetworkAvailabilityTester
    {
        Task<(float timeSec, List<NetworkAvailabilityTestResult> networkTests)> CheckNetworkAvailabilityAsync();
    }
}
