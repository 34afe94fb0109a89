/*
 * JSON-backed proxy rules entry with an integer "default" and a string "type". The parameterless
 * constructor sets only the type, to an empty string.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class ProxyRulesSection : ConfigPropertyBase
    {
        private const string DEFAULT = "default";
        private const string TYPE = "type";

        public ProxyRulesSection()
        {
            Type = string.Empty;
        }

        public ProxyRulesSection(string source) : base(source) { }
        public ProxyRulesSection(JObject source) : base(source) { }

        /// <summary>
        /// Non-nullable here, unlike the nullable Default on ProxyRuleSection, so the getter always
        /// yields an int.
        /// </summary>
        public int Default
        {
            get => GetValue<int>(DEFAULT);
            set => Source[DEFAULT] = value;
        }
        public string Type
        {
            get => GetValue<string>(TYPE);
            set => Source[TYPE] = value;
        }
    }
}
