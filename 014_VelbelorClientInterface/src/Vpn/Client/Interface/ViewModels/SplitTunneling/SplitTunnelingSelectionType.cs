// Written for the callers in 014 (no file held it): which split-tunnelling list is edited. The code spells the bypass
// list both BypassVpn and ByPassVpn: one value under two names.
namespace Vpn.Client.Interface.ViewModels.SplitTunneling
{
    public enum SplitTunnelingSelectionType
    {
        BypassVpn,
        ByPassVpn = BypassVpn,
        RouteViaVpn
    }
}
