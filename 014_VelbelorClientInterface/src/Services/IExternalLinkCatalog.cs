using System;

namespace Velbelor.Client.Interface.Services
{
    /// <summary>
    /// External link catalog
    /// </summary>
    public interface IExternalLinkCatalog
    {
        /// <summary>
        /// Gets Terms of Service uri
        /// </summary>
        Uri TermsOfServiceUri { get; }
        /// <summary>
        /// Gets home uri
        /// </summary>
        Uri HomeUri { get; }
        /// <summary>
        /// Gets Privacy Policy uri
        /// </summary>
        Uri  PrivacyPolicyUri { get; }
        /// <summary>
        /// Gets FAQ uri
        /// </summary>
        Uri FaqUri { get; }
    }
}
