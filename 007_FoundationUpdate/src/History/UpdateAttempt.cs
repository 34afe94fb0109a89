/*
 * Serializable record of attempt counts for one update version, with the Version written as a
 * string. Empty, with zero counts and an undefined version, marks no history, and record equality
 * matches any record holding those values.
 */
using Foundation.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;

namespace Foundation.Update.History
{
	[DataContract]
	public sealed record UpdateAttempt
	{
		public static readonly UpdateAttempt Empty;

		[DataMember]
		public int InstallAttempts { get; init; }

		[DataMember]
		public int DownloadAttempts { get; init; }

		[DataMember]
		[JsonConverter(typeof (VersionConverter))]
		public Version UpdateVersion { get; init; }

		public UpdateAttempt()
		{
			InstallAttempts = 0;
			DownloadAttempts = 0;
			UpdateVersion = AssemblyExtensions.UndefinedVersion;
		}

		static UpdateAttempt()
		{
			Empty = new UpdateAttempt();
		}
	}
}
