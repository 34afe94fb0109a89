using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a subscriber purchase.
    /// </summary>
    [Serializable]
    public class Purchase
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the check time.
        /// </summary>
        public string CheckTime { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the [active purchase].
        /// </summary>
        /// <value><c>true</c> if [active purchase]; otherwise, <c>false</c>.</value>
        public bool ActivePurchase { get; set; }
    }
}
