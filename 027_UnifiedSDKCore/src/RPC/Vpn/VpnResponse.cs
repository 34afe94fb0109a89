/*
 * Gathers VPN RPC results in fifteen typed slots, one per operation name such as Login or
 * StartVpn. Code that has only an operation name and an untyped result fills a slot through
 * IItem.Assign, which picks the slot by exact name and casts the value to that slot's type. Every
 * slot also has a public property for direct use. When serialized with Newtonsoft.Json, only
 * non-null slots are written. Several slots may be set at once, and assigning the same name again
 * overwrites the earlier value.
 */
using System;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.RPC.Vpn
{   		

	[Serializable]
	public sealed class VpnResponse: IItem
	{
		/// <summary>
		/// Fifteen slots; each has a matching name in Assign and a JsonProperty, so adding an
		/// operation needs all three.
		/// </summary>
		private InitializeResponse initialize;
		private GetCurrentUserResponse getCurrentUser;
		private LoginResponse login;
		private LogoutResponse logout;
		private GetApplicationConfigResponse getApplicationConfig;
		private GetRemoteConfigResponse getRemoteConfig;
		private GetLocationsResponse getLocations;
		private StartVpnResponse startVpn;
		private StopVpnResponse stopVpn;
		private UseProxyResponse useProxy;
		private GetCredentialsResponse getCredentials;
		private GetRemainingTrafficResponse getRemainingTraffic;
		private GetConnectionStateResponse getConnectionState;
		private GetConnectedServerInfoResponse getConnectedServerInfo;
		private StartVpnSessionResponse startVpnSession;

		/// <summary>
		/// An explicit interface member, so it can be called only through an IItem reference and
		/// not on a VpnResponse variable. Names are compared exactly and case-sensitively, so
		/// "login" matches nothing and throws.
		/// </summary>
		void IItem.Assign(string name, object value)
		{
			// Each check returns after assigning, so at most one slot changes per call.
			if (name is "Initialize") {
				// The as cast gives null when the value has another type, so a mismatched value
				// sets the slot to null without an error; for example Assign("Login", a
				// LogoutResponse) leaves Login null.
				this.Initialize = value as InitializeResponse;
				return;
			}
			if (name is "GetCurrentUser") {
				this.GetCurrentUser = value as GetCurrentUserResponse;
				return;
			}
			if (name is "Login") {
				this.Login = value as LoginResponse;
				return;
			}
			if (name is "Logout") {
				this.Logout = value as LogoutResponse;
				return;
			}
			if (name is "GetApplicationConfig") {
				this.GetApplicationConfig = value as GetApplicationConfigResponse;
				return;
			}
			if (name is "GetRemoteConfig") {
				this.GetRemoteConfig = value as GetRemoteConfigResponse;
				return;
			}
			if (name is "GetLocations") {
				this.GetLocations = value as GetLocationsResponse;
				return;
			}
			if (name is "StartVpn") {
				this.StartVpn = value as StartVpnResponse;
				return;
			}
			if (name is "StopVpn") {
				this.StopVpn = value as StopVpnResponse;
				return;
			}
			if (name is "GetCredentials") {
				this.GetCredentials = value as GetCredentialsResponse;
				return;
			}
			if (name is "GetRemainingTraffic") {
				this.GetRemainingTraffic = value as GetRemainingTrafficResponse;
				return;
			}
			// UseProxy is tested after GetRemainingTraffic, unlike the field order; this changes
			// nothing because only one name can match.
			if (name is "UseProxy") {
				this.UseProxy = value as UseProxyResponse;
				return;
			}
			if (name is "GetConnectionState") {
				this.GetConnectionState = value as GetConnectionStateResponse;
				return;
			}
			if (name is "GetConnectedServerInfo") {
				this.GetConnectedServerInfo = value as GetConnectedServerInfoResponse;
				return;
			}
			if (name is "StartVpnSession") {
				this.StartVpnSession = value as StartVpnSessionResponse;
				return;
			}
			// Any name outside the fifteen, null included, ends here, and every slot keeps its
			// value.
			throw new ArgumentException("Unhandled value name: " + name, "name");
		}

		/// <summary>
		/// NullValueHandling.Ignore leaves unset slots out of the JSON; for example, with only
		/// StartVpn set, the output has just a StartVpn key. The same setting is on every property
		/// below.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public InitializeResponse @Initialize {
			get { return this.initialize; }
			set { this.initialize = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetCurrentUserResponse @GetCurrentUser {
			get { return this.getCurrentUser; }
			set { this.getCurrentUser = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public LoginResponse @Login {
			get { return this.login; }
			set { this.login = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public LogoutResponse @Logout {
			get { return this.logout; }
			set { this.logout = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetApplicationConfigResponse @GetApplicationConfig {
			get { return this.getApplicationConfig; }
			set { this.getApplicationConfig = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetRemoteConfigResponse @GetRemoteConfig {
			get { return this.getRemoteConfig; }
			set { this.getRemoteConfig = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetLocationsResponse @GetLocations {
			get { return this.getLocations; }
			set { this.getLocations = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public StartVpnResponse @StartVpn {
			get { return this.startVpn; }
			set { this.startVpn = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public StopVpnResponse @StopVpn {
			get { return this.stopVpn; }
			set { this.stopVpn = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public UseProxyResponse @UseProxy {
			get { return this.useProxy; }
			set { this.useProxy = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetCredentialsResponse @GetCredentials {
			get { return this.getCredentials; }
			set { this.getCredentials = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetRemainingTrafficResponse @GetRemainingTraffic {
			get { return this.getRemainingTraffic; }
			set { this.getRemainingTraffic = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetConnectionStateResponse @GetConnectionState {
			get { return this.getConnectionState; }
			set { this.getConnectionState = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetConnectedServerInfoResponse @GetConnectedServerInfo {
			get { return this.getConnectedServerInfo; }
			set { this.getConnectedServerInfo = value; }
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public StartVpnSessionResponse @StartVpnSession {
			get { return this.startVpnSession; }
			set { this.startVpnSession = value; }
		}
	}

}
