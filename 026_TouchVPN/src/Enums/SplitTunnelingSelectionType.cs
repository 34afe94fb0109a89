namespace TouchVPN.Enums
{
    /// <summary>
    /// Which split-tunnelling list is meant: the websites and apps that bypass the VPN, or the ones
    /// routed through it.
    /// </summary>
    public enum SplitTunnelingSelectionType
    {
        BypassVpn,
        RouteViaVpn
    }
}
