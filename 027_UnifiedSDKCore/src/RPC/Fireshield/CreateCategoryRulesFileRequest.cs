/*
 * Carries category rule content as one string, serialized under the XML root
 * CreateCategoryRulesFile.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    [Serializable]
    [XmlRoot("CreateCategoryRulesFile")]
    public class CreateCategoryRulesFileRequest
    {
        public string CategoryRulesContent { get; set; }

        public CreateCategoryRulesFileRequest() { }
    }
}
