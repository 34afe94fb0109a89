namespace Backend.UserApi.Misc
{
    /// <summary>
    /// VPN protocol as the backend names it; ToString gives the wire name, so a ProtocolType can be
    /// sent as a query value as it is.
    /// </summary>
    public sealed class ProtocolType
    {
        public static readonly ProtocolType Hydra = new("hydra");
        public static readonly ProtocolType HydraTcp = new("hydra-tcp");
        public static readonly ProtocolType OpenVpn = new("openvpn");
        public static readonly ProtocolType OpenVpnTcp = new("openvpn-tcp");
        public static readonly ProtocolType OpenVpnUdp = new("openvpn-udp");
        public static readonly ProtocolType IPsec = new("ipsec");
        public static readonly ProtocolType Wireguard = new("wireguard");

        internal ProtocolType(string type)
        {
            Type = type;
        }

        public string Type { get; }

        public override string ToString() => Type;
    }
}
