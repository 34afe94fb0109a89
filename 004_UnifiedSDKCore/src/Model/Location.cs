using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// The Location object describes the VPN server to which the client wants to connect. If this operation is not called, the default behavior is to connect to the optimal location.
    /// </summary>
    [Serializable]
    public class Location
    {
        /// <summary>
        /// Provides the location name label. The client can have a list of Locations defined. The name of it must map to the selected Location name label.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Location description.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Indicates the location state. We currently have 2 states; AVAILABLE and UNAVAILABLE.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// The location labels which defines a country or membership details between other Locations.
        /// </summary>
        public Label Labels { get; set; }
        
    }
}
