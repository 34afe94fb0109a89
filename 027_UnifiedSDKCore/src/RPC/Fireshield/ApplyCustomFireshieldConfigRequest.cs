/*
 * Holds the settings sent to apply a Fireshield configuration under the XML root
 * ApplyCustomFireshieldConfig, where categories and their rules are given as single strings rather
 * than as lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    [Serializable]
    [XmlRoot("ApplyCustomFireshieldConfig")]
    public class ApplyCustomFireshieldConfigRequest
    {
        public bool Enabled { get; set; }
        public string AlertPageDomain { get; set; }
        public string AlertPagePath { get; set; }
        public List<string> Services { get; set; }
        public string CategoriesFile { get; set; }
        public string CategoryRulesFile { get; set; }
    }
}
