/*
 * Wraps only an access token, set once by the constructor. Each ResponseMapper read makes a new
 * RemainingTrafficResponseMapper, and ToString is built by AttributesToString.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Parameters
{
	public class RemainingTrafficParams
	{
		[StringifyIncluded]
		[ParamName("access_token")]
		public string AccessToken => accessToken;

		private readonly string accessToken;

		internal static RemainingTrafficResponseMapper ResponseMapper => new();

		public RemainingTrafficParams(string accessToken) => this.accessToken = accessToken;

		public override string ToString() => this.AttributesToString();
	}
}
