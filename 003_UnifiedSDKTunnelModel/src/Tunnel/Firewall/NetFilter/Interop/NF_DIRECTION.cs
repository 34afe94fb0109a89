/*
 * Defines direction bits: NF_D_BOTH (3) equals NF_D_IN (1) OR NF_D_OUT (2).
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal enum NF_DIRECTION : int
    {
        NF_D_IN = 0x01,
        NF_D_OUT = 0x02,
        NF_D_BOTH = 0x03
    }
}
