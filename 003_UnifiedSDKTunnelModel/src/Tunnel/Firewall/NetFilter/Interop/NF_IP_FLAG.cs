/*
 * Defines bit values for IP packet flags: NFIF_NONE is 0 and NFIF_READONLY is the lowest bit.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal enum NF_IP_FLAG : int
    {
        NFIF_NONE = 0x00000000,
        NFIF_READONLY = 0x00000001
    }
}
