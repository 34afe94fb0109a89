using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Wireguard
{
	/// <summary>
	/// The request body for connect. DataMember names set the JSON keys.
	/// </summary>
	[DataContract]
	sealed class WireguardConnectRequest
	{
		[DataMember(Name = "client_public_key")]
		internal string ClientPublicKey { get; set; }

		[DataMember(Name = "username")]
		internal string UserName { get; set; }

		[DataMember(Name = "password")]
		internal string Password { get; set; }

		/// <summary>
		/// Sent only when connecting to the node directly; left out of the body when null.
		/// </summary>
		[DataMember(Name = "access_token", EmitDefaultValue = false)]
		internal string AccessToken { get; set; }

		/// <summary>
		/// When the array is null it is left out of the body instead of being sent as null.
		/// </summary>
		[DataMember(Name = "next_hops", EmitDefaultValue = false)]
		internal string[] NextHopes { get; set; }
	}
}
