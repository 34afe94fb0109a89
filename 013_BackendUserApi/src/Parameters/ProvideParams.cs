/*
 * Holds the inputs for a provide call: a node, an access token, a protocol type, version strings
 * and option values. Every value is exposed read-only except WithCertificate. The seven
 * constructors form a chain. Each overload forwards to the one with one fewer argument and then
 * sets only the field it adds, so any value a shorter overload does not take stays at its default,
 * null or false. ToString comes from the AttributesToString extension, and ResponseMapper supplies
 * the mapper type paired with these parameters.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Mappers;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;

namespace Backend.UserApi.Parameters
{
	public class ProvideParams
	{
		[StringifyIncluded]
		[ParamName("access_token")]
		public string AccessToken => accessToken;

		/// <summary>
		/// Has StringifyIncluded but, unlike the properties around it, no ParamName attribute.
		/// </summary>
		[StringifyIncluded] public VpnNode VpnNode => vpnNode;

		[StringifyIncluded]
		[ParamName("type")]
		public ProtocolType Type => type;

		/// <summary>
		/// The only property with a setter, so the certificate flag can change after construction;
		/// the base constructor also assigns it through this setter.
		/// </summary>
		[StringifyIncluded]
		[ParamName("cert")]
		public bool WithCertificate
		{
			get => withCertificate;
			set => withCertificate = value;
		}

		[StringifyIncluded]
		[ParamName("sdk_version")]
		public string SdkVersion => sdkVersion;

		[StringifyIncluded]
		[ParamName("app_version")]
		public string AppVersion => appVersion;

		[StringifyIncluded]
		[ParamName("config_version")]
		public string ConfigVersion => configVersion;

		[StringifyIncluded]
		[ParamName("ipv6")]
		public bool IPv6 => ipv6;

        [StringifyIncluded]
        [ParamName("profile")]
        public string Profile => profile;

        [StringifyIncluded]
        [ParamName("custom_dns")]
        public string CustomDns => customDns;

        [StringifyIncluded]
        [ParamName("user_dns")]
        public string UserDns => userDns;

        [StringifyIncluded]
        [ParamName("hydra_routes")]
        public bool HydraRoutes => hydraRoutes;

        /// <summary>
        /// Every field except withCertificate is readonly and is written only inside a constructor.
        /// </summary>
        private readonly string accessToken;
		private readonly VpnNode vpnNode;
		private readonly ProtocolType type;
		private bool withCertificate;
		private readonly string sdkVersion;
		private readonly string appVersion;
		private readonly string configVersion;
		private readonly bool ipv6;
		private readonly string profile;
		private readonly string customDns;
		private readonly string userDns;
		private readonly bool hydraRoutes;

		/// <summary>
		/// Expression-bodied, so each read creates a new ProvideResponseMapper instead of sharing
		/// one instance.
		/// </summary>
		internal static ProvideResponseMapper ResponseMapper => new();

		/// <summary>
		/// Base of the chain: it sets the six required values, leaves configVersion, profile,
		/// customDns and userDns null, and leaves ipv6 and hydraRoutes false.
		/// </summary>
		public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
			ProtocolType type, string sdkVersion, string appVersion)
		{
			this.vpnNode = vpnNode;
			this.accessToken = accessToken;
			WithCertificate = withCertificate;
			this.type = type;
			this.sdkVersion = sdkVersion;
			this.appVersion = appVersion;
		}

		public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
			ProtocolType type, string sdkVersion, string appVersion, string configVersion)
			: this(
				vpnNode,
				accessToken,
				withCertificate,
				type,
				sdkVersion,
				appVersion
			)
		{
			this.configVersion = configVersion;
		}

		/// <summary>
		/// Example: new ProvideParams(node, token, true, type, sdk, app, cfg, true) runs the
		/// six-argument body, then sets configVersion, then ipv6. That leaves profile, customDns
		/// and userDns null and hydraRoutes false.
		/// </summary>
		public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
			ProtocolType type, string sdkVersion, string appVersion, string configVersion, bool ipv6)
			: this(
				vpnNode,
				accessToken,
				withCertificate,
				type,
				sdkVersion,
				appVersion,
				configVersion
			)
		{
			this.ipv6 = ipv6;
		}

		public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
			ProtocolType type, string sdkVersion, string appVersion, string configVersion, bool ipv6, string profile)
			: this(
				vpnNode,
				accessToken,
				withCertificate,
				type,
				sdkVersion,
				appVersion,
				configVersion,
				ipv6
			)
		{
			this.profile = profile;
		}

        public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
            ProtocolType type, string sdkVersion, string appVersion, string configVersion, bool ipv6, string profile, string customDns)
            : this(
                vpnNode,
                accessToken,
                withCertificate,
                type,
                sdkVersion,
                appVersion,
                configVersion,
                ipv6,
                profile
            )
        {
            this.customDns = customDns;
        }

        public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
            ProtocolType type, string sdkVersion, string appVersion, string configVersion, bool ipv6, string profile, string customDns, string userDns)
            : this(
                vpnNode,
                accessToken,
                withCertificate,
                type,
                sdkVersion,
                appVersion,
                configVersion,
                ipv6,
                profile,
                customDns
            )
        {
            this.userDns = userDns;
        }

        /// <summary>
        /// The parameter names differ from the fields but map by position: protocol becomes type,
        /// libVer sdkVersion, appVer appVersion, hydraConfigVer configVersion, customDnsName
        /// customDns and dns userDns.
        /// </summary>
        public ProvideParams(VpnNode vpnNode, string accessToken, bool withCertificate,
            ProtocolType protocol, string libVer, string appVer, string hydraConfigVer, bool ipv6, string profile, string customDnsName, string dns, bool hydraRoutes)
            : this(
                vpnNode,
                accessToken,
                withCertificate,
                protocol,
                libVer,
                appVer,
                hydraConfigVer,
                ipv6,
                profile,
                customDnsName,
                dns
            )
        {
            this.hydraRoutes = hydraRoutes;
        }


        /// <summary>
        /// Delegates to the AttributesToString extension instead of formatting the fields by hand.
        /// </summary>
        public override string ToString() => this.AttributesToString();
	}
}
