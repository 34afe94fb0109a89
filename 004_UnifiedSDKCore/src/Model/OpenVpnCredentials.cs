/*
 * Credentials shape that CredentialConverter picks for JSON carrying an "Ip" key; Port is text.
 */
namespace UnifiedSDK.Core.Model
{
    using System;

    [Serializable]
    public class OpenVpnCredentials : Credentials
    {
        public string Ip { get; set; }

        public string Port { get; set; }

        public string Name { get; set; }

        public bool Certificate { get; set; }
    }
}
