// Written for the callers in 014 (no file held it): the features switched on by the "features"
// configuration section ({"Enabled": [names]}), read when the application starts; until it is read,
// or when the configuration has no such section, every feature is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common;
using Vpn.Client.Services.Sdk;

namespace Foundation.Sdk.Features
{
    public sealed class FeatureManager : IFeatureManager
    {
        private HashSet<string> enabled;

        public FeatureManager(ConfigurationSections configuration)
        {
            Task.Run(async () =>
            {
                var section = await configuration.GetAsync<FeaturesSection>("features").ConfigureAwait(false);

                if (section?.Enabled != null)
                {
                    enabled = new HashSet<string>(section.Enabled, StringComparer.Ordinal);

                    foreach (var name in section.Enabled)
                    {
                        FeatureChanged?.Invoke(this, new ValueEventArgs<FeatureKey>((FeatureKey)name));
                    }
                }
            });
        }

        public event EventHandler<ValueEventArgs<FeatureKey>> FeatureChanged;

        public bool IsFeatureEnabled(FeatureKey key) => enabled == null || enabled.Contains(key.Name);

        private sealed class FeaturesSection
        {
            public List<string> Enabled { get; set; }
        }
    }
}
