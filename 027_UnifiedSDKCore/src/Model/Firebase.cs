/*
 * Serializable data holder for a user profile: display name, email, local id and photo URL
 * strings.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class Firebase
    {
        public Firebase()
        {
        }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string LocalId { get; set; }

        public string PhotoUrl { get; set; }
    }
}
