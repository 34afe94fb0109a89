/*
 * Holds three strings for a purchase call: an access token, a type and a token. Each is fixed at
 * construction and exposed read-only with a ParamName, and ToString goes through
 * AttributesToString.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Parameters
{
	public class PurchaseParams
	{
		[StringifyIncluded]
		[ParamName("access_token")]
		public string AccessToken => accessToken;

		[StringifyIncluded]
		[ParamName("type")]
		public string Type => type;

		[StringifyIncluded]
		[ParamName("token")]
		public string Token => token;

		private readonly string accessToken;
		private readonly string type;
		private readonly string token;

		/// <summary>
		/// A new PurchaseResponseMapper is created on every read of this property.
		/// </summary>
		internal static PurchaseResponseMapper ResponseMapper => new();

		public PurchaseParams(string accessToken, string type, string token)
		{
			this.accessToken = accessToken;
			this.type = type;
			this.token = token;
		}

		public override string ToString() => this.AttributesToString();
	}
}
