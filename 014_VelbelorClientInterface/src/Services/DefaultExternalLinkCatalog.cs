/*
 * Supplies the fixed web addresses for the terms, home, privacy policy and support pages; each
 * property read builds a new Uri instance.
 */
using System;

namespace Velbelor.Client.Interface.Services
{
    public sealed class DefaultExternalLinkCatalog : IExternalLinkCatalog
    {
        public Uri TermsOfServiceUri => new Uri("https://vpnapp.example/terms/");
        public Uri HomeUri => new Uri("https://vpnapp.example");
        public Uri PrivacyPolicyUri => new Uri("https://vpnapp.example/privacy-policy/");
        public Uri FaqUri => new Uri("https://vpnapp.example/support/");
    }
}
