/*
 * These are data contracts for a category-based filter configuration, serialized through
 * System.Runtime.Serialization attributes. CategoryFilterConfig is the root contract. Its
 * OnSerializing hook overwrites the sizing and timeout fields and swaps in a fresh
 * ScannedConnsStats. The serializer then runs that nested object's own hook, which stamps its
 * sliding-window fields, so none of those values on the wire reflect what callers assigned.
 * CategoryRule's hook forces a wildcard destination IP for ip-type rules. FilterSettings and
 * CategoryClass are plain holders.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Backend.UserApi.net48.EAPEFNACINOJPDAMPLNF.LBLOPDEGPMHOKEIJCCAB.LLKFEHFNFHAOENJOKKLN;
using UnifiedSDK.Tunnel.net48.EAPEFNACINOJPDAMPLNF.HIPKOKFNELOJBHCKOJIK;

#nullable enable

namespace PLLBGKDLCEBFNFHAIAIECEJGKLKBCFHMBLGN
{
    [DataContract]
    internal class CategoryFilterConfig
    {
        /// <summary>
        /// Only Categories is initialized here, so Services, ScannedConnsStats and FileRules stay
        /// null until set. Deserialization by DataContractSerializer skips constructors, so
        /// Categories may also be null on read objects.
        /// </summary>
        internal CategoryFilterConfig()
        {
            Categories = new List<CategoryRule>();
        }


        [OnSerializing]
        internal void OnSerializing(StreamingContext a)
        {
            // These assignments run just before writing and replace any earlier value. For
            // example, setting WhitelistSize to 500 still emits 10000.
            WhitelistSize = 10000;
            CategCacheSize = 1000;
            CategCacheTimeout = 30;
            CategRequestTimeout = 3000;

            // A new instance guarantees the nested key is never null. Its own OnSerializing then
            // fills the sliding-window settings before it is written.
            ScannedConnsStats = new ScannedConnsStats();
        }


        [DataMember(Name = "service-enabled", Order = 0)]
        internal int ServiceEnabled
        {
            get;
            set;
        }

        [DataMember(Name = "services", Order = 1)]
        internal List<string> Services
        {
            get;
            set;
        }

        [DataMember(Name = "whitelist-size", Order = 2)]
        internal int WhitelistSize
        {
            get;
            set;
        }

        [DataMember(Name = "categ-cache-size", Order = 3)]
        internal int CategCacheSize
        {
            get;
            set;
        }

        [DataMember(Name = "categ-cache-timeout", Order = 4)]
        internal int CategCacheTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// Order values decide output position, not declaration order. Keys are emitted as 0–4,
        /// then categories (5), category-rules (6), this field (7) and scanned-conns-stats (8).
        /// </summary>
        [DataMember(Name = "categ-request-timeout", Order = 7)]
        internal int CategRequestTimeout
        {
            get;
            set;
        }

        [DataMember(Name = "scanned-conns-stats", Order = 8)]
        internal ScannedConnsStats ScannedConnsStats
        {
            get;
            set;
        }

        [DataMember(Name = "categories", Order = 5)]
        internal List<CategoryRule> Categories
        {
            get;
            set;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null list drops the "category-rules" key entirely instead
        /// of writing null.
        /// </summary>
        [DataMember(Name = "category-rules", Order = 6, EmitDefaultValue = false)]
        internal List<FileRule>? FileRules      // Maybe null
        {
            get;
            set;
        }
    }

    [DataContract]
    internal class CategoryRule
    {
        [OnSerializing]
        internal void OnSerializing(StreamingContext a)
        {
            // A null Type yields null, and null == false is false, so it falls through like "ip".
            // Only a non-null Type other than exactly "ip" (ordinal, case-sensitive) returns
            // early.
            if (Type?.Equals("ip", StringComparison.Ordinal) == false)
            {
                return;
            }

            // Any DestinationIp the caller set on an ip-type rule is replaced by the wildcard.
            DestinationIp = "*";
        }


        [DataMember(Name = "category", Order = 0)]
        internal string Category
        {
            get;
            set;
        }

        [DataMember(Name = "type", Order = 1)]
        internal string Type
        {
            get;
            set;
        }

        /// <summary>
        /// For non-ip rules left null, the "dst-ip" key is omitted from the output.
        /// </summary>
        [DataMember(Name = "dst-ip", Order = 2, EmitDefaultValue = false)]
        internal string? DestinationIp      // Maybe null
        {
            get;
            set;
        }
    }

    internal class DomainRule
    {
        public DomainRule()
        {
        }


        [DataMember]
        internal string  Category
        {
            get;
            set;
        }

        [DataMember]
        internal List<string> DomainAddresses
        {
            get;
            set;
        }
    }

    [DataContract]
    internal class FileRule
    {
        [DataMember(Name = "category")]
        internal string Category
        {
            get;
            set;
        }

        [DataMember(Name = "file")]
        internal string FilePath
        {
            get;
            set;
        }
    }

    [DataContract]
    internal class FilterSettings
    {
        internal FilterSettings()
        {
            Services = new List<string>();
            Categories = new List<CategoryRule>();
            DomainRules = new List<DomainRule>();
        }


        /// <summary>
        /// No Order is given here, so the serializer writes these members in its default order
        /// rather than declaration order.
        /// </summary>
        [DataMember(Name = "enabled")]
        internal bool Enabled
        {
            get;
            set;
        }

        [DataMember(Name = "services")]
        internal List<string> Services
        {
            get;
            set;
        }

        [DataMember(Name = "alert_page")]
        internal PGEKKIIKFIKNLHDLMBOKPFIILJCMDJMMMIPI AlertPage
        {
            get;
            set;
        }

        [DataMember(Name = "categories")]
        internal List<CategoryRule> Categories
        {
            get;
            set;
        }

        /// <summary>
        /// Without a DataMember attribute, this list is not part of this DataContract and is
        /// neither written nor read.
        /// </summary>
        internal List<DomainRule> DomainRules
        {
            get;
            set;
        }
    }

    [DataContract]
    internal class CategoryClass
    {
        [DataMember(Name = "name", Order = 0)]
        internal string Name
        {
            get;
            set;
        }

        [DataMember(Name = "id", Order = 1)]
        internal int Id
        {
            get;
            set;
        }

        /// <summary>
        /// When AlertPage holds its default value, the "alert-page" key is left out of the output.
        /// </summary>
        [DataMember(Name = "alert-page", EmitDefaultValue = false, Order = 2)]
        internal PGEKKIIKFIKNLHDLMBOKPFIILJCMDJMMMIPI AlertPage     // Maybe null
        {
            get;
            set;
        }
    }

    [DataContract]
    internal class ScannedConnsStats
    {
        [OnSerializing]
        internal void OnSerializing(StreamingContext a)
        {
            // Like the parent hook, these overwrite caller values on every serialization. Enabled
            // is always written as 1.
            Enabled = 1;

            SlideWndLength = 88200;
            SlideWndPrecision = 1800;
            SlideWndFile = "sliding_window.txt";
        }


        [DataMember(Name = "enabled")]
        internal int Enabled
        {
            get;
            set;
        }

        [DataMember(Name = "slide-wnd-length")]
        internal int SlideWndLength
        {
            get;
            set;
        }

        [DataMember(Name = "slide-wnd-precision")]
        internal int SlideWndPrecision
        {
            get;
            set;
        }

        [DataMember(Name = "slide-wnd-file")]
        internal string SlideWndFile
        {
            get;
            set;
        }
    }
}
