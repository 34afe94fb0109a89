/*
 * Holds a server URI and a session id, both readonly, and creates a new
 * WireguardWatchResponseMapper on each ResponseMapper read.
 */
using System;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Parameters
{
	public class WireguardWatchParams
	{
		public Uri Server => server;
		public string SessionId => sessionId;

		internal static WireguardWatchResponseMapper ResponseMapper => new();

		readonly Uri server;
		readonly string sessionId;

		public WireguardWatchParams(Uri server, string sessionId)
		{
			this.server = server;
			this.sessionId = sessionId;
		}
	}
}
