namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Start parameters for OpenVPN: profile certificate, user name and password, plus a logging
    /// flag.
    /// </summary>
    public interface IStartOpenVpnTunnelParameters : IStartTunnelParameters
    {
        /// <summary>
        /// Certificate with profile (.opvn)
        /// </summary>
        string Certificate { get; }

        /// <summary>
        /// Machine's name
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Password
        /// </summary>
        string Password { get; }

        /// <summary>
        /// A flag indicating whether logging is enabled.
        /// </summary>
        bool EnableLogging { get; }
    }
}
