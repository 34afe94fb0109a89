/*
 * Bundles retrieved configuration sections with a time-to-live and a revision string. The
 * constructor keeps the given list reference as is, so later changes to a mutable list passed in
 * show through Sections.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Collections.Generic;

    public class ConfigurationRetrievalResult
    {
        public ConfigurationRetrievalResult(IReadOnlyList<ConfigurationSection> sections, TimeSpan ttl, string revision)
        {
            this.Sections = sections;
            this.Ttl = ttl;
            this.Revision = revision;
        }

        public TimeSpan Ttl { get; private set; }

        public IReadOnlyList<ConfigurationSection> Sections { get; private set; }

        public string Revision { get; private set; }
    }
}
