using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a custom profile.
    /// </summary>
    [Serializable]
    public class CustomProfile
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        public CustomProfileLable Labels { get; set; }
    }
}
