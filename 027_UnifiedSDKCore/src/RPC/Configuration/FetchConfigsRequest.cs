/*
 * Parameters for fetching named configs, serialized by XmlSerializer under a FetchConfigs root
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Configuration;

namespace UnifiedSDK.Core.RPC.Configuration
{
    [Serializable]
    [XmlRoot(ElementName = "FetchConfigs")]
    public class FetchConfigsRequest
    {
        [XmlElement(IsNullable = false)]
        public string AccessToken { get; set; }
        /// <summary>
        /// XmlElement on a list writes each entry as its own ConfigNames element without a wrapper,
        /// and a null list is omitted.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public List<string> ConfigNames { get; set; }
        [XmlElement(IsNullable = false)]
        public List<ConfigRequestParameter> Parameters { get; set; }    
    }
}
