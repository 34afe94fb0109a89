using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Start parameters for IPsec, which add only the adapter name to the shared settings.
    /// </summary>
    public interface IStartIPsecTunnelParameters : IStartTunnelParameters
    {
        /// <summary>
        /// Adpater name (Windows or Mac)
        /// </summary>
        string AdapterName { get; }
    }
}
