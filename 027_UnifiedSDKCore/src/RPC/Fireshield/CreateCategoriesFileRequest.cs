/*
 * Carries category content as one string, serialized under the XML root CreateCategoriesFile.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    [Serializable]
    [XmlRoot("CreateCategoriesFile")]
    public class CreateCategoriesFileRequest
    {
        public string CategoriesContent { get; set; }

        
        public CreateCategoriesFileRequest() { }
    }
}
