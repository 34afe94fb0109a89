/*
 * Builds request bodies from parameter objects: the login as form fields found by reflection, the
 * WireGuard calls as JSON strings of their request models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Backend.UserApi.Attributes;
using Backend.UserApi.Model.Wireguard;
using Backend.UserApi.Parameters;
using Newtonsoft.Json;

namespace Backend.UserApi.Extensions
{
	internal static class RequestExtension
	{
		/// <summary>
		/// Form fields of the login, one per ParamName property; null values are left out.
		/// </summary>
		internal static IEnumerable<KeyValuePair<string, string>> SerializeRequest(this LoginParams parameters)
		{
			// Each value is sent as its ToString text; for example, a property with ParamName
			// "login" holding "x" yields the pair login=x.
			return parameters.GetType().GetProperties()
				.Where(prop => Attribute.IsDefined(prop, typeof(ParamNameAttribute)))
				.Select(prop => new KeyValuePair<string, string>(prop.GetCustomAttribute<ParamNameAttribute>().ParamName, prop.GetValue(parameters)?.ToString()))
				.Where(pair => pair.Value != null)
				.ToList();
		}

		internal static string SerializeRequest(this WireguardConnectParams parameters)
		{
			// A null PersonalBridgeNodes gives null NextHopes; each node is sent as its ToString
			// text.
			return JsonConvert.SerializeObject(new WireguardConnectRequest
			{
				ClientPublicKey = parameters.PublicKey,
				UserName = parameters.UserName,
				Password = parameters.Password,
				AccessToken = parameters.AccessToken,
				NextHopes = parameters.PersonalBridgeNodes?.Select(x => x.ToString()).ToArray(),
			});
		}

		/// <summary>
		/// Update and disconnect share this body: the session id plus the user name, password and
		/// access token.
		/// </summary>
		internal static string SerializeRequest(this WireguardSessionParams parameters)
		{
			return JsonConvert.SerializeObject(new WireguardSessionRequest
			{
				SessionId = parameters.SessionId,
				UserName = parameters.UserName,
				Password = parameters.Password,
				AccessToken = parameters.AccessToken,
			});
		}

		/// <summary>
		/// Only the session id goes into the watch request.
		/// </summary>
		internal static string SerializeRequest(this WireguardWatchParams parameters)
		{
			return JsonConvert.SerializeObject(new WireguardWatchRequest { SessionId = parameters.SessionId });
		}
	}
}
