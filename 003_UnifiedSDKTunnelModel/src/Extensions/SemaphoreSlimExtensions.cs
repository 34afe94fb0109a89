/*
 * Releases a SemaphoreSlim and ignores only SemaphoreFullException, so a release beyond the
 * maximum count is dropped while other exceptions still propagate.
 */
using System.Threading;

namespace UnifiedSDK.Tunnel.Model.Extensions;

internal static class SemaphoreSlimExtensions
{
    internal static void ReleaseSafely(this SemaphoreSlim semaphoreSlim)
    {
        try
        {
            semaphoreSlim.Release();
        }
        catch (SemaphoreFullException)
        {
        }
    }
}
