namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client
{
    /// <summary>
    /// Response codes of the DNS header (RFC 1035, 4.1.1).
    /// </summary>
    internal enum RCodes
    {
        NoError = 0,
        FormatError = 1,
        ServerFailure = 2,
        NameError = 3,
        NotImplemented = 4,
        Refused = 5
    }
}
