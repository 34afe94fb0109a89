/*
 * Defines option bits for native setup. NFF_NONE is 0 and the other values combine with OR, for
 * example 0x4 | 0x8 = 0xC.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal enum NF_FLAGS : int
    {
        NFF_NONE = 0x00000000,
        NFF_DONT_DISABLE_TEREDO = 0x00000001,
        NFF_DONT_DISABLE_TCP_OFFLOADING = 0x00000002,
        NFF_DISABLE_AUTO_REGISTER = 0x00000004,
        NFF_DISABLE_AUTO_START = 0x00000008,
    }
}
