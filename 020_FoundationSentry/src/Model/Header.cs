/*
 * Header serialized as event_id, dsn and sent_at; each field starts as an empty string, not null.
 */
using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
	public class Header
	{
		public Header()
		{
			EventId = string.Empty;
			Dsn = string.Empty;
			SentAt = string.Empty;
		}

		[JsonProperty("event_id")]
		public string EventId { get; init; }

		[JsonProperty("dsn")]
		public string Dsn { get; init; }

		[JsonProperty("sent_at")]
		public string SentAt { get; init; }
	}
}
