using System;
using System.Linq;

namespace Backend.UserApi.Model.Users
{
    /// <summary>
    /// How a user signs in; Method is the name the backend expects, e.g. "firebase". ToString gives
    /// the same name, so it can be sent as a form value as it is.
    /// </summary>
    public sealed class AuthenticationMethod
    {
        private static readonly string[] KnownMethods =
        {
            "oauth", "live", "google", "twitter", "facebook", "anonymous", "firebase", "github", "aura"
        };

        internal AuthenticationMethod(string method)
        {
            Method = method;
        }

        public string Method { get; }

        /// <summary>
        /// Case-insensitive, so "Firebase" and "firebase" give the same method.
        /// </summary>
        /// <exception cref="ArgumentException">The method is not one the backend knows.</exception>
        public static AuthenticationMethod Parse(string method)
        {
            var known = KnownMethods.FirstOrDefault(x => string.Equals(x, method, StringComparison.OrdinalIgnoreCase));
            if (known == null)
            {
                throw new ArgumentException($"Unknown authentication method '{method}'.", nameof(method));
            }

            return new AuthenticationMethod(known);
        }

        public override string ToString() => Method;
    }
}
