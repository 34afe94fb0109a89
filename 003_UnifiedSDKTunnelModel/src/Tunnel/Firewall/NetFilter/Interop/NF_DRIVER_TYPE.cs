/*
 * Defines driver kind codes, with DT_UNKNOWN as 0.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal enum NF_DRIVER_TYPE : int
    {
        DT_UNKNOWN = 0x00000000,
        DT_TDI = 0x00000001,
        DT_WFP = 0x00000002
    }
}
