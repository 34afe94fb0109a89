/*
 * Holds one device snapshot as init-only properties, so its values are fixed once the object
 * initializer runs. Newtonsoft.Json writes each property under the name given in its attribute, so
 * renaming a property does not change the JSON.
 */
using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
	/// <summary>
	/// Device snapshot sent with each error report; built by <see cref="DeviceBuilder"/>.
	/// </summary>
	public class Device
	{
		[JsonProperty("sdkName")]
		public string SdkName { get; init; } = string.Empty;

		[JsonProperty("sdkVersion")]
		public string SdkVersion { get; init; } = string.Empty;

		[JsonProperty("model")]
		public string Model { get; init; } = string.Empty;

		[JsonProperty("oemName")]
		public string OemName { get; init; } = string.Empty;

		[JsonProperty("osName")]
		public string OsName { get; init; } = string.Empty;

		[JsonProperty("osVersion")]
		public string OsVersion { get; init; } = string.Empty;

		[JsonProperty("locale")]
		public string Locale { get; init; } = string.Empty;

		/// <summary>Minutes from UTC.</summary>
		[JsonProperty("timeZoneOffset")]
		public int TimeZoneOffset { get; init; }

		/// <summary>
		/// One of four members that may be null. Every non-nullable string starts as empty rather
		/// than null.
		/// </summary>
		[JsonProperty("screenSize")]
		public string? ScreenSize { get; init; }

		[JsonProperty("appVersion")]
		public string AppVersion { get; init; } = string.Empty;

		[JsonProperty("appBuild")]
		public string AppBuild { get; init; } = string.Empty;

		[JsonProperty("osBuild")]
		public string OsBuild { get; init; } = string.Empty;

		[JsonProperty("osApiLevel")]
		public int? OsApiLevel { get; init; }

		[JsonProperty("appNamespace")]
		public string? AppNamespace { get; init; }

		[JsonProperty("carrierCountry")]
		public string? CarrierCountry { get; init; }
	}
}
