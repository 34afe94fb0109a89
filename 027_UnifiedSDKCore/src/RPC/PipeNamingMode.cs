using System.Linq;

namespace UnifiedSDK.Core.RPC
{
    /// <summary>
    /// Provides an RPC pipe name.
    /// </summary>
    internal delegate string PipeNameProvider();

    /// <summary>
    /// Defines how RPC pipe names are provided.
    /// </summary>
    public enum PipeNamingMode
    {
        /// <summary>
        /// Use fixed, well-known pipe names (SDKEnvironment constants).
        /// Recommended for normal clients.
        /// </summary>
        Fixed = 0,

        /// <summary>
        /// Resolve pipe names dynamically from registry.
        /// Useful for multi-instance service or advanced enterprise scenarios.
        /// </summary>
        Dynamic = 1
    }
}
