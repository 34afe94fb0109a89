/*
 * Log item descriptor; its type is always "log", and its creator sets the length.
 */
using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
	internal class Event
	{
		public Event() => Type = "log";

		[JsonProperty("type")]
		public string Type { get; }

		[JsonProperty("length")]
		public int Length { get; init; }
	}
}
