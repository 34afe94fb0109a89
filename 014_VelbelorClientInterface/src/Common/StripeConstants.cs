/*
 * Groups string constants for page addresses, a storage path, response markers and link prefixes.
 */
namespace Velbelor.Client.Interface.Common
{
    internal static class StripeConstants
    {
        public const string StripeTempPath  = "user/stripe";
        public const string BlankUri        = "about:blank";
        /// <summary>
        /// Ends with an empty deviceHash query value, so callers append the hash to it.
        /// </summary>
        public const string StripeURL       = "https://app.vpnvendor.example/stripe/windows?deviceHash=";
        public const string ResponseEmpty   = "empty";
        public const string ResponseOpenMailApp = "OpenEmailApp";
        public const string MailAppLink = "mailto:";
        /// <summary>
        /// The three named OpenLink constants all begin with this prefix.
        /// </summary>
        public const string OpenLink = "OpenLink:";
        public const string OpenLinkPrivacyPolicy = "OpenLink:PrivacyPolicy";
        public const string OpenLinkTermsofService = "OpenLink:TermsofService";
        public const string OpenLinkFAQ = "OpenLink:FAQ";
    }
}
