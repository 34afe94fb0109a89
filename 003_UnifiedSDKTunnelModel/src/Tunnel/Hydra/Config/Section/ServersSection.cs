/*
 * JSON-backed wrapper around a "servers" array of server descriptor sections.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class ServersSection : ConfigPropertyBase
    {
        private const string SERVERS = "servers";

        public ServersSection()
        {
           // Starts with an empty array rather than no array.
           ServerDescriptors = new ConfigArray<ServerDescriptorSection>();
        }

        public ServersSection(string source) : base(source) { }
        public ServersSection(JObject source) : base(source) { }

        /// <summary>
        /// Read through GetArray of descriptor sections; written back by converting with ToJson.
        /// </summary>
        public IConfigArray<ServerDescriptorSection> ServerDescriptors
        {
            get => GetArray<ServerDescriptorSection>(SERVERS);
            set => Source[SERVERS] = ToJson(value);
        }
    }
}
