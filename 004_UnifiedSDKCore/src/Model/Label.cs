using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a server label.
    /// </summary>
    [Serializable]
    public class Label
    {
        /// <summary>
        /// City.
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// Country.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Subdivision.
        /// </summary>
        public string Subdivision { get; set; }
    }
}
