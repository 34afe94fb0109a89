using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Social associated with subscriber
    /// </summary>
    [Serializable]
    public class Social
    {
        /// <summary>
        /// Firebase
        /// </summary>
        public Firebase Firebase { get; set; }
    }
}
