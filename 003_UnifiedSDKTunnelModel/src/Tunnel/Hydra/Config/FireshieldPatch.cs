/*
 * Data contract for a fireshield settings patch: an enabled flag, service names, an optional alert
 * page and categories, with the lists created empty by the constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class FireshieldPatch
    {
        internal FireshieldPatch()
        {
            Services = new List<string>();
            Categories = new List<CategoryType>();
            DomainRules = new List<DomainRule>();
        }

        [DataMember(Name = "enabled")]
        internal bool Enabled { get; set; }

        [DataMember(Name = "services")]
        internal List<string> Services { get; set; }

        [DataMember(Name = "alert_page")]
        internal AlertPage? AlertPage { get; set; }

        [DataMember(Name = "categories")]
        internal List<CategoryType> Categories { get; set; }

        /// <summary>
        /// Carries no DataMember attribute, so the data contract serializer neither writes nor
        /// reads it.
        /// </summary>
        internal List<DomainRule> DomainRules { get; set; }
    }
}
