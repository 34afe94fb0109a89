using System;
using System.Collections.Generic;

namespace Foundation.Sentry.Model
{
	/// <summary>
	/// Represents one error log.
	/// </summary>
	internal class ManagedErrorLog
	{
		public ManagedErrorLog()
		{
			// Null when PROCESSOR_ARCHITECTURE is not set in the environment.
			Architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
			// A new Guid on each construction, so two logs never share an Id.
			Id = Guid.NewGuid();
		}

		public ExceptionDto Exception { get; init; }

		public bool Fatal { get; init; }

		public string ProcessName { get; set; }

		public string Architecture { get; init; }

		/// <summary>The time the process has been launched.</summary>
		public DateTime AppLaunchTimestamp { get; set; }

		/// <summary>Generate by the library. Not editable.</summary>
		public Guid Id { get; }

		public DateTime Timestamp { get; set; }

		public string? UserId { get; set; }

		public Device? Device { get; set; }

		/// <summary>
		/// All non standard (Sentry.io) props.
		/// </summary>
		public IReadOnlyDictionary<string, object?> Properties { get; init; }
	}
}
