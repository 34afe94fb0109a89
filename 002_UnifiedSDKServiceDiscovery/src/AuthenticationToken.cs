/*
 * Holds an access token string with its creation and expiration times, all fixed by the
 * constructor; nothing checks the times' DateTimeKind or that expiration comes after creation.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;

    public class AuthenticationToken
    {
        public AuthenticationToken(string accessToken, DateTime creationTimeUtc, DateTime expirationTimeUtc)
        {
            this.AccessToken = accessToken;
            this.CreationTimeUtc = creationTimeUtc;
            this.ExpirationTimeUtc = expirationTimeUtc;
        }

        public string AccessToken { get; private set; }

        public DateTime CreationTimeUtc { get; private set; }

        public DateTime ExpirationTimeUtc { get; private set; }
    }
}
