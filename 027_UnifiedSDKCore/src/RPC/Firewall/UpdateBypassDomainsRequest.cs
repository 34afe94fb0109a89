/*
 * Carries the domain list for a bypass update, serialized under the XML root UpdateBypassDomains.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Firewall
{
    [Serializable]
    [XmlRoot("UpdateBypassDomains")]
    public class UpdateBypassDomainsRequest
    {
        public List<string> Domains { get; set; }

        public UpdateBypassDomainsRequest() 
        {
            // Starts as an empty list rather than null.
            Domains = new List<string>();
        }
    }
}
