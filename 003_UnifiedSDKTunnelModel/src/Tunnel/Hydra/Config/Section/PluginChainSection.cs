/*
 * JSON-backed view of a plugin chain entry with keys "name", "id" and "alert-page". Each property
 * reads from the backing Source object and writes straight back to it, so the JSON stays the only
 * store of values.
 */
using UnifiedSDK.Tunnel.Model.Configuration;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class PluginChainSection : ConfigPropertyBase
    {
        private const string NAME = "name";
        private const string ID = "id";
		private const string ALERTPAGE = "alert-page";

        public PluginChainSection()
        {
            // A new chain starts with an empty name rather than no name.
            Name = string.Empty;
        }

        public PluginChainSection(string source) : base(source) { }
        public PluginChainSection(JObject source) : base(source) { }

        public string Name
		{
			get => GetValue<string>(NAME);
			set => Source[NAME] = value;
		}

		internal int? Id
		{
			get => GetValue<int?>(ID);
			set => Source[ID] = value;
		}

		/// <summary>
		/// The setter stores the nested section's own JSON object, or null when no section is
		/// given.
		/// </summary>
		internal AlertPage AlertPage
        {
			get => GetObject<AlertPage>(ALERTPAGE);
			set => Source[ALERTPAGE] = value?.Source;
        }
    }
}
