namespace UnifiedSDK.Core.Model.Enums
{
    /// <summary>
    /// Authentication method enumeration.
    /// </summary>
    public enum AuthenticationMethod
    {
        /// <summary>
        /// OAuth
        /// </summary>
        OAuth = 0,

        /// <summary>
        /// Live
        /// </summary>
        Live = 1,

        /// <summary>
        /// Google
        /// </summary>
        Google = 2,

        /// <summary>
        /// Twitter
        /// </summary>
        Twitter = 3,

        /// <summary>
        /// Facebook
        /// </summary>
        Facebook = 4,

        /// <summary>
        /// Anonymous
        /// </summary>
        Anonymous = 5,

        /// <summary>
        /// Firebase
        /// </summary>
        Firebase = 6,
        /// <summary>
        /// GitHub
        /// </summary>
        GitHub = 7,

        /// <summary>
        /// Aura account
        /// </summary>
        Aura = 8,
    }
}
