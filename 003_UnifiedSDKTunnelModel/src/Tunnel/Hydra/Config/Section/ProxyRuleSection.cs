/*
 * JSON-backed proxy rule whose properties map to "type", "default" and "FQDN". Every get and set
 * goes through the backing Source object.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
	public class ProxyRuleSection : ConfigPropertyBase
	{
		private const string TYPE = "type";
		private const string DEFAULT = "default";
		/// <summary>
		/// The key is upper-case, unlike the other keys in these sections, and must be spelled
		/// exactly this way.
		/// </summary>
		private const string FQDN = "FQDN";

		public ProxyRuleSection() { }

		public ProxyRuleSection(string source) : base(source) { }
		public ProxyRuleSection(JObject source) : base(source) { }

		public string Type
		{
			get => GetValue<string>(TYPE);
			set => Source[TYPE] = value;
		}
		/// <summary>
		/// Nullable, so callers can tell an unset value apart from 0.
		/// </summary>
		public int? Default
		{
			get => GetValue<int?>(DEFAULT);
			set => Source[DEFAULT] = value;
		}
		public string Fqdn
		{
			get => GetValue<string>(FQDN);
			set => Source[FQDN] = value;
		}

		/// <summary>
		/// Builds a peer-proxy rule with default set to 1 and leaves Fqdn unset.
		/// </summary>
		public static ProxyRuleSection CreateDefaultSection() => new ProxyRuleSection
		{
			Type = "proxy_peer",
			Default = 1
		};
	}
}
