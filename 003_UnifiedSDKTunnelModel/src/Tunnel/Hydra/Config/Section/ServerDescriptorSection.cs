/*
 * JSON-backed server descriptor: a name, a nested labels section, and string arrays of IPs and SNI
 * tags. Arrays are read through GetStringArray and written through ToJson.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class ServerDescriptorSection : ConfigPropertyBase
    {
        private const string NAME = "name";
        private const string LABELS = "labels";
        private const string IPS = "ips";
        private const string SNITAG = "sni_tag";

        /// <summary>
        /// Sets name to null and both arrays to empty, but leaves labels unset, so Labels may be
        /// absent on a new descriptor.
        /// </summary>
        public ServerDescriptorSection()
        {
            Name = null;
            Ips = new ConfigArray<string>();
            SniTag = new ConfigArray<string>();
        }

        public ServerDescriptorSection(string source) : base(source) { }
        public ServerDescriptorSection(JObject source) : base(source) { }

        public string Name
        {
            get => GetValue<string>(NAME);
            set => Source[NAME] = value;
        }
        public ServerLabelsSection Labels
        {
            get => GetObject<ServerLabelsSection>(LABELS);
            set => Source[LABELS] = value?.Source;
        }
        public IConfigArray<string> Ips
        {
            get => GetStringArray(IPS);
            // The array is converted with ToJson before it is stored, because Source holds JSON
            // rather than config arrays.
            set => Source[IPS] = ToJson(value);
        }
        /// <summary>
        /// The key "sni_tag" is singular even though the value is an array.
        /// </summary>
        public IConfigArray<string> SniTag
        {
            get => GetStringArray(SNITAG);
            set => Source[SNITAG] = ToJson(value);
        }
    }
}
