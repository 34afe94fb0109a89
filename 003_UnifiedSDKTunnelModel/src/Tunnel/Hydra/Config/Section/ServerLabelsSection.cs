/*
 * JSON-backed label set for a server: project, plus city, country, name and state stored under
 * keys that carry a "server_" prefix. Each property reads and writes one string key in the backing
 * Source object.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class ServerLabelsSection : ConfigPropertyBase
    {
        private const string PROJECT = "project";
        private const string CITY = "server_city";
        /// <summary>
        /// The constant name is spelled CONTRY, but the key it holds is "server_country".
        /// </summary>
        private const string CONTRY = "server_country";
        private const string NAME = "server_name";
        private const string STATE = "server_state";

        /// <summary>
        /// Assigns null to all five labels through their setters, rather than leaving them
        /// untouched.
        /// </summary>
        public ServerLabelsSection()
        {
            Project = null;
            City = null;
            Country = null;
            Name = null;
            State = null;
        }

		public ServerLabelsSection(string source) : base(source) { }
		public ServerLabelsSection(JObject source) : base(source) { }

        /// <summary>
        /// Project is the only key here without the "server_" prefix.
        /// </summary>
        public string Project
        {
            get => GetValue<string>(PROJECT);
            set => Source[PROJECT] = value;
        }
        public string City
        {
            get => GetValue<string>(CITY);
            set => Source[CITY] = value;
        }
        public string Country
        {
            get => GetValue<string>(CONTRY);
            set => Source[CONTRY] = value;
        }
        /// <summary>
        /// Maps to "server_name"; this is a different key from the "name" key in
        /// ServerDescriptorSection.
        /// </summary>
        public string Name
        {
            get => GetValue<string>(NAME);
            set => Source[NAME] = value;
        }
        public string State
        {
            get => GetValue<string>(STATE);
            set => Source[STATE] = value;
        }
    }
}
