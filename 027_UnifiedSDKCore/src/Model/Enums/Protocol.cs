namespace UnifiedSDK.Core.Model.Enums
{
    public enum Protocol
    {
        /// <summary>
        /// Unknown is zero, so a default or unset value reads as Unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// Hydra with https - port 443.
        /// </summary>
        HydraTcp,

        /// <summary>
        /// Hydra with dtls - port 443.
        /// </summary>
        Hydra,

        /// <summary>
        /// Open VPN with TCP/UDP
        /// </summary>
        OpenVpn,

        /// <summary>
        /// Open VPN with TCP
        /// </summary>
        OpenVpnTcp,
        
        /// <summary>
        /// Open VPN with UDP.
        /// </summary>
        OpenVpnUdp,

        /// <summary>
        /// IKEv2 + IPsec + EAP
        /// </summary>
        IPsec,
        
        /// <summary>
        /// WireGuard
        /// </summary>
        Wireguard,

        /// <summary>
        /// The protocols the service fetches credentials for through the remote configuration.
        /// </summary>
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
