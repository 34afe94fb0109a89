/*
 * Data contract for one category entry whose destination IP is filled in during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class CategoryType
    {
        [DataMember(Name = "category", Order = 0)]
        internal string? Category { get; set; }

        [DataMember(Name = "type", Order = 1)]
        internal string? Type { get; set; }

        [DataMember(Name = "dst-ip", Order = 2, EmitDefaultValue = false)]
        internal string? DestinationIp { get; set; }

        [OnSerializing]
        internal void Initialize(StreamingContext ctx)
        {
            // Returns early only for a non-null Type other than "block_dns". For "block_dns", and
            // also for a null Type, where the expression ends in null ?? false, DestinationIp is
            // set to loopback.
            if (!Type?.Equals("block_dns", StringComparison.Ordinal) ?? false)
            {
                return;
            }

            DestinationIp = "127.0.0.1";
        }
    }
}
