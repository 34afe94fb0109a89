/*
 * Data contract naming one plugin chain entry by name and id. Order fixes the key sequence, and
 * the alert page is left out of the output when null.
 */
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class PluginChainRule
    {
        [DataMember(Name = "name", Order = 0)]
        internal string? Name { get; set; }

        [DataMember(Name = "id", Order = 1)]
        internal int Id { get; set; }

        [DataMember(Name = "alert-page", EmitDefaultValue = false, Order = 2)]
        internal AlertPage? AlertPage { get; set; }
    }
}
