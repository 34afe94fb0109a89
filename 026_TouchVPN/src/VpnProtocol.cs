namespace TouchVPN
{
    /// <summary>
    /// The protocols the settings screen offers, by the names of the SDK protocols UnifiedSDK.Service
    /// gets credentials for (its GetCredentials refuses the others); Undefined leaves the choice to
    /// the settings provider.
    /// </summary>
    public enum VpnProtocol
    {
        Undefined,
        ChameleonAutomatic,
        ChameleonUdp,
        ChameleonTcp,
        Obfsproxy,
        Quic,
        TcpTunnel80,
        TcpTunnel443,
        UdpTunnel
    }
}
