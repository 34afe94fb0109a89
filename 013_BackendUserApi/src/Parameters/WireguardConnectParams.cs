/*
 * Holds what a WireGuard connect call needs: the server URI, credentials, the client public key,
 * an optional access token and a read-only list of personal bridge node URIs. All values are fixed
 * at construction and exposed read-only. No ParamName or StringifyIncluded attributes are used
 * here, and ToString is not overridden.
 */
using System;
using System.Collections.ObjectModel;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Parameters
{
	public class WireguardConnectParams
	{
		public Uri Server => server;
		public string AccessToken => accessToken;
		public string PublicKey => publicKey;
		public string UserName => userName;
		public string Password => password;
		public ReadOnlyCollection<Uri> PersonalBridgeNodes => personalBridgeNodes;

		internal static WireguardConnectResponseMapper ResponseMapper => new();

		private readonly Uri server;
		private readonly string accessToken;
		private readonly string publicKey;
		private readonly string userName;
		private readonly string password;
		private readonly ReadOnlyCollection<Uri> personalBridgeNodes;

		/// <summary>
		/// Leaves accessToken null. The password arrives as pswd and is stored in password.
		/// </summary>
		public WireguardConnectParams(Uri server, string userName, string pswd, string publicKey,
			ReadOnlyCollection<Uri> personalBridgeNodes)
		{
			this.server = server;
			this.publicKey = publicKey;
			this.userName = userName;
			password = pswd;
			this.personalBridgeNodes = personalBridgeNodes;
		}

		/// <summary>
		/// The access token is sent along in the body; null leaves it out.
		/// </summary>
		public WireguardConnectParams(Uri server, string accessToken, string userName, string pswd, string publicKey,
			ReadOnlyCollection<Uri> personalBridgeNodes)
			: this(server, userName, pswd, publicKey, personalBridgeNodes)
		{
			// Runs the five-argument body first. accessToken is the second argument in this
			// overload, ahead of userName, so the two overloads differ in argument position as
			// well as count.
			this.accessToken = accessToken;
		}
	}
}
