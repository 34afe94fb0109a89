using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Firebase Projects can manage authentication via the Firebase FirebaseAuthentication service.
    /// </summary>
    [Serializable]
    public class Firebase
    {
        /// <summary>
        /// Display name.
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Email.
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// Local id.
        /// </summary>
        public string LocalId { get; set; }
        /// <summary>
        /// Photo URL.
        /// </summary>
        public string PhotoUrl { get; set; }
    }
}
