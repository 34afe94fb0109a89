/*
 * Data contract pairing a category with its domain addresses; without explicit names, the keys are
 * the property names Category and DomainAddresses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class DomainRule
    {
        [DataMember]
        internal string? Category { get; set; }

        [DataMember]
        internal List<string> DomainAddresses { get; set; } = null!;
    }
}
