/*
 * Holds an access token together with the UTC times it was created and expires; all three are set
 * by the constructor and every setter is private, so an instance cannot change after construction.
 */
using System;
namespace UnifiedSDK.ServiceDiscovery
{
    public class AuthenticationToken
    {
        string _accessToken;
        DateTime _creationTimeUtc;
        DateTime _expirationTimeUtc;
        /// <summary>
        /// Stores the arguments as given, with no check for a null token or for an expiration that
        /// falls before creation.
        /// </summary>
        public AuthenticationToken(string accessToken, DateTime creationTimeUtc, DateTime expirationTimeUtc)
        {
            AccessToken = accessToken;
            CreationTimeUtc = creationTimeUtc;
            ExpirationTimeUtc = expirationTimeUtc;
        }

        public string AccessToken
        {
            get
            {
                return _accessToken;
            }

            private set
            {
                _accessToken = value;
            }
        }

        public DateTime CreationTimeUtc
        {
            get
            {
                return _creationTimeUtc;
            }

            private set
            {
                _creationTimeUtc = value;
            }
        }

        public DateTime ExpirationTimeUtc
        {
            get
            {
                return _expirationTimeUtc;
            }

            private set
            {
                _expirationTimeUtc = value;
            }
        }
    }
}
