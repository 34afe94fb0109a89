using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Stores the firewall configuration.
    /// </summary>
    [Serializable]
    public class FireshieldConfiguration
    {
        /// <summary>
        /// Indicates whether the firewall is enabled or not.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
