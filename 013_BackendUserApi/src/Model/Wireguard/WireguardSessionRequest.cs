using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Wireguard
{
	/// <summary>
	/// The request body for update and disconnect: the session and the credentials that own it.
	/// </summary>
	[DataContract]
	sealed class WireguardSessionRequest
	{
		[DataMember(Name = "session_id")]
		internal string SessionId { get; set; }

		[DataMember(Name = "username")]
		internal string UserName { get; set; }

		[DataMember(Name = "password")]
		internal string Password { get; set; }

		[DataMember(Name = "access_token", EmitDefaultValue = false)]
		internal string AccessToken { get; set; }
	}
}
