using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a custom profile label.
    /// </summary>
    [Serializable]
    public class CustomProfileLable
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }
    }
}
