/*
 * Request and response types for the GetApplicationConfig call. The request serializes to XML
 * under the root element GetApplicationConfig and carries an access token. The response adds a
 * ConfigData string to MethodResponse.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Vpn {

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("GetApplicationConfig")]
    public class GetApplicationConfigRequest {
        
        private string accessTokenField;

        /// <summary>
        /// Because IsNullable is false, XmlSerializer leaves the element out when AccessToken is
        /// null instead of writing an xsi:nil element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=false)]
        public string AccessToken {
            get {
                return this.accessTokenField;
            }
            set {
                this.accessTokenField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    public class GetApplicationConfigResponse : MethodResponse {
        
        private string configDataField;

        public GetApplicationConfigResponse() {
        }

        /// <summary>
        /// Hands an existing MethodResponse to the base constructor; ConfigData stays null until it
        /// is set.
        /// </summary>
        public GetApplicationConfigResponse(MethodResponse response) : base(response) {
        }

        public string ConfigData {
            get {
                return this.configDataField;
            }
            set {
                this.configDataField = value;
            }
        }
    }
}
