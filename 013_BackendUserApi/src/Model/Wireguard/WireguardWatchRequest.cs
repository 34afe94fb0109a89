/*
 * Data contract holding one session identifier, serialized under the name session_id.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Wireguard
{
	[DataContract]
	sealed class WireguardWatchRequest
	{
		[DataMember(Name = "session_id")]
		internal string SessionId { get; set; }
	}
}
