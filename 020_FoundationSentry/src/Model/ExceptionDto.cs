/*
 * Exception shape carrying type, message, optional raw stack trace and frames, nested through
 * InnerExceptions into a tree.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
	/// <summary>Can be serialized to ExceptionData compatible with Sentry.</summary>
	public class ExceptionDto
	{
		/// <summary>
		/// JsonRequired makes deserialization fail when type or message is missing.
		/// </summary>
		[JsonRequired]
		[JsonProperty(PropertyName = "type")]
		public string Type { get; init; }

		[JsonProperty(PropertyName = "message")]
		[JsonRequired]
		public string Message { get; init; }

		/// <summary>Stack trace is optional.</summary>
		[JsonProperty(PropertyName = "stackTrace", Required = Required.Default)]
		public string? StackTrace { get; init; }

		[JsonProperty(PropertyName = "frames")]
		public IReadOnlyList<StackFrame> Frames { get; init; }

		[JsonProperty(PropertyName = "innerExceptions", Required = Required.Default)]
		public IReadOnlyList<ExceptionDto>? InnerExceptions { get; init; }
	}
}
