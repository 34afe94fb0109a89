using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a bundle of devices, which has a single subscription.
    /// </summary>
    [Serializable]
    public class Bundle
    {
        /// <summary>
        /// Bundle id.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Bundle name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Device count limit for this bundle.
        /// </summary>
        public int DeviceLimit { get; set; }
        /// <summary>
        /// Session count limit for this bundle.
        /// </summary>
        public int SessionLimit { get; set; }
    }
}
