/*
 * One rule category and its domains; EnsureFileRules builds one per Rules entry and writes its
 * domains to a file.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    internal class ApplicationDomains
    {
        [DataMember]
        internal string Category { get; set; }
        [DataMember]
        internal List<string> DomainAddresses { get; set; }
    }
}
