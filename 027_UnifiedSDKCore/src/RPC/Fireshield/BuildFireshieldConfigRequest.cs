/*
 * Holds the settings sent to build a Fireshield configuration under the XML root
 * BuildFireshieldConfig, carrying categories and their domain rules inline as Category and
 * CategoryRule lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    [Serializable]
    [XmlRoot("BuildFireshieldConfig")]
    public class BuildFireshieldConfigRequest
    {
        public bool Enabled { get; set; }
        public string AlertPageDomain { get; set; }
        public string AlertPagePath { get; set; }
        public List<string> Services { get; set; }
        public List<Category> Categories { get; set; }
        public List<CategoryRule> CategoryRules { get; set; }
    }
}
