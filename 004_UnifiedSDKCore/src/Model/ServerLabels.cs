using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// A label of the server.
    /// </summary>
    [Serializable]
    public class ServerLabels
    {
        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State { get; set; }
    }
}
