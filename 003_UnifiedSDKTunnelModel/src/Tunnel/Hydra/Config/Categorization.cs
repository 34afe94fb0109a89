/*
 * Data contract for the categorization settings. Order fixes the key sequence, so categories and
 * category-rules are written before categ-request-timeout and scanned-conns-stats, whatever their
 * place in the class.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class Categorization
    {
        internal Categorization()
        {
            Categories = new List<CategoryType>();
        }

        [DataMember(Name = "service-enabled", Order = 0)]
        internal int ServiceEnabled { get; set; }

        [DataMember(Name = "services", Order = 1)]
        internal List<string> Services { get; set; } = null!;

        [DataMember(Name = "whitelist-size", Order = 2)]
        internal int WhitelistSize { get; set; }

        [DataMember(Name = "categ-cache-size", Order = 3)]
        internal int CategCacheSize { get; set; }

        [DataMember(Name = "categ-cache-timeout", Order = 4)]
        internal int CategCacheTimeout { get; set; }

        [DataMember(Name = "categ-request-timeout", Order = 7)]
        internal int CategRequestTimeout { get; set; }

        [DataMember(Name = "scanned-conns-stats", Order = 8)]
        internal ScannedConnsStats ScannedConnsStats { get; set; } = null!;

        [DataMember(Name = "categories", Order = 5)]
        internal List<CategoryType> Categories { get; set; }

        /// <summary>
        /// Left out of the output entirely when null.
        /// </summary>
        [DataMember(Name = "category-rules", EmitDefaultValue = false, Order = 6)]
        internal List<FileRule>? FileRules { get; set; }

        /// <summary>
        /// Runs before each serialization and overwrites the four limits and the stats block, so
        /// values a caller set on them are replaced. ServiceEnabled, Services, Categories and
        /// FileRules keep whatever the caller set.
        /// </summary>
        [OnSerializing]
        internal void Initialize(StreamingContext ctx)
        {
            WhitelistSize = 10000;
            CategCacheSize = 1000;
            CategCacheTimeout = 30;
            ScannedConnsStats = new ScannedConnsStats();
            CategRequestTimeout = 3000;
        }
    }
}
