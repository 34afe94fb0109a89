/*
 * Holds a server URI, credentials and a session id for a WireGuard session call, and pairs them
 * with WireguardUpdateResponseMapper. All values are readonly and set in the constructors.
 */
using System;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Parameters
{
	public class WireguardSessionParams
	{
		public Uri Server => server;
		public string AccessToken => accessToken;
		public string SessionId => sessionId;
		public string UserName => userName;
		public string Password => password;

		internal static WireguardUpdateResponseMapper ResponseMapper => new();

		readonly Uri server;
		readonly string accessToken;
		readonly string sessionId;
		readonly string userName;
		readonly string password;

		public WireguardSessionParams(Uri server, string userName, string pswd, string sessionId)
		{
			this.server = server;
			this.userName = userName;
			password = pswd;
			this.sessionId = sessionId;
		}

		/// <summary>
		/// Same as the four-argument form, which leaves accessToken null, plus accessToken. Here it
		/// comes second, before userName.
		/// </summary>
		public WireguardSessionParams(Uri server, string accessToken, string userName, string pswd, string sessionId)
			: this(server, userName, pswd, sessionId)
		{
			this.accessToken = accessToken;
		}
	}
}
