/*
 * Request and reply of the credentials call. The request picks the protocol, node, DNS, custom
 * profile, Fireshield and debug-location options, and the BackendResponse reply holds the
 * resulting Credentials.
 */
using System;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("GetCredentials")]
    public class GetCredentialsRequest
    {
        public string AccessToken { get; set; }

        public Protocol Protocol { get; set; }

        /// <summary>
        /// VpnNode is abstract, so in XML the element is named after the concrete node kind.
        /// </summary>
        [XmlElement("VpnCustomLocation", typeof(VpnCustomLocation))]
        [XmlElement("OptimalLocationNode", typeof(OptimalLocationNode))]
        public VpnNode VpnNode { get; set; }

        public bool WithCertificate { get; set; }

        public DnsServer CustomDns { get; set; }

        public string UserDns { get; set; }

        /// <summary>
        /// Name of the custom profile.
        /// </summary>
        public string Profile { get; set; }

        public FireshieldConfiguration FireshieldConfiguration { get; set; }

        /// <summary>
        /// IsDebug, DebugCountry, DebugRegion and DebugState are independent properties; nothing in
        /// this class ties the three strings to IsDebug.
        /// </summary>
        public bool IsDebug { get; set; }

        public string DebugCountry { get; set; }

        public string DebugRegion { get; set; }

        public string DebugState { get; set; }

        public bool HydraRoutes { get; set; }
    }

    [Serializable]
    public class GetCredentialsResponse : BackendResponse
    {
        public GetCredentialsResponse()
        {
        }

        /// <summary>
        /// Credentials stays null when the reply is built this way.
        /// </summary>
        public GetCredentialsResponse(MethodResponse response) : base(response)
        {
        }

        public Credentials Credentials { get; set; }
    }
}
