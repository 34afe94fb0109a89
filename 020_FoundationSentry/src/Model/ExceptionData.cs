/*
 * Exception entry serialized as type, value and stacktrace; type and message start as empty
 * strings and stack trace starts as null.
 */
using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
	public class ExceptionData
	{
		public ExceptionData()
		{
			Type = string.Empty;
			Message = string.Empty;
		}

		[JsonProperty("type")]
		public string Type { get; init; }

		[JsonProperty("value")]
		public string Message { get; init; }

		/// <summary>StackTrace is optional. Include only when available.</summary>
		[JsonProperty("stacktrace")]
		public StackTrace StackTrace { get; init; }
	}
}
