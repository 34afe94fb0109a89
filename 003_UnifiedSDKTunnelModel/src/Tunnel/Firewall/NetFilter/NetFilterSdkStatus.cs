/*
 * Mirrors NF_STATUS with positive codes: IOError 4 pairs with NF_STATUS_IO_ERROR -4, so a plain
 * cast does not map one to the other.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
    internal enum NetFilterSdkStatus
    {
        Success = 0,
        Fail = 1,
        InvalidEndpointID = 2,
        NotInitialized = 3,
        IOError = 4
    }
}
