/*
 * Connection details for an OpenVPN endpoint, built by CredentialsConverter when the JSON holds
 * OpenVpnPassword.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.Model
{
    [Serializable]
    public class OpenVpnCredentials : Credentials
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        public string Name { get; set; }
        public bool Certificate { get; set; }
    }
}
