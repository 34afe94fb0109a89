using UnifiedSDK.Core.Model.Enums;
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a Firewall error.
    /// </summary>
    [Serializable]
    public class FireshieldError
    {
        /// <summary>
        /// The error code.
        /// </summary>
        [XmlElement(ElementName = "code")]
        [JsonProperty("code")]
        public FireshieldErrorCode FireshieldErrorCode { get; set; }
        /// <summary>
        /// The error message.
        /// </summary>
        [XmlElement(ElementName = "message")]
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
