/*
 * JSON-backed "ssl" section with no typed properties; it holds only the JSON it is given.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class SslSection : ConfigPropertyBase
    {
        public SslSection() { }

        public SslSection(string source) : base(source) { }
        public SslSection(JObject source) : base(source) { }
    }
}
