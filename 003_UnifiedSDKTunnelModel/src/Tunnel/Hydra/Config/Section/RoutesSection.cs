/*
 * JSON-backed "routes" section that holds a single nested "default" section.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class RoutesSection : ConfigPropertyBase
    {
        private const string DEFAULT = "default";

        public RoutesSection()
        {
            // A new instance gets an empty nested default section, so the routes tree is already
            // in place.
            Default = new DefaultSection();
        }
        public RoutesSection(string source) : base(source) { }
        public RoutesSection(JObject source) : base(source) { }

        public DefaultSection Default
        {
            get => GetObject<DefaultSection>(DEFAULT);
            // Stores the nested section's JSON object, or null when no section is given.
            set => Source[DEFAULT] = value?.Source;
        }
    }
}
