/*
 * Carries the outcome of starting the VPN process: a success flag, plus a process id that is zero
 * when none is passed.
 */
namespace UnifiedSDK.Tunnel.Authentication.HydraCompany
{
    internal class HydraVpnProcessResult
    {
        internal HydraVpnProcessResult(bool success, int pId = 0)
        {
            this.IsSuccess = success;
            this.VpnProcessId = pId;
        }
        internal bool IsSuccess { get; set; }
        internal int VpnProcessId { get; set; }
    }
}
