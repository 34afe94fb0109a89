namespace TouchVPN
{
    /// <summary>
    /// The protocols the settings screen offers, by the names of the SDK's supported protocols;
    /// Undefined leaves the choice to the settings provider.
    /// </summary>
    public enum VpnProtocol
    {
        Undefined,
        Hydra,
        HydraTcp,
        OpenVpn,
        OpenVpnUdp,
        OpenVpnTcp,
        IPsec,
        Wireguard
    }
}
