/*
 * Collects device, OS and application details into a Device record for error reports. The With*
 * methods store caller values and return the same builder, so calls can be chained in any order
 * after the constructor seeds defaults. Build merges those fields with values read at call time
 * from the registry, OS version, current culture and local time zone.
 */
using System;
using System.Globalization;
using Foundation.Common;
using Microsoft.Win32;

namespace Foundation.Sentry.Model
{
	internal sealed class DeviceBuilder
	{
		private string sdkName;
		private Version sdkVersion;
		/// <summary>
		/// When this stays null, Build emits an empty app version.
		/// </summary>
		private Version? appVersion;

		private string? appBuild;
		private string? locale;
		private string? countryCode;
		private string? screenSize;
		private string? deviceModel;
		private string? oemName;

		public DeviceBuilder()
		{
			sdkName = "unknown-sdk";
			sdkVersion = new Version(0, 1, 0);
			// Default carrier country; WithCountryCode can replace it or clear it with null.
			countryCode = GeoLocation.CountryCodeIso2;
		}

		private static string? GetNamespace()
		{
			return System.Reflection.Assembly.GetEntryAssembly()?.EntryPoint.DeclaringType?.Namespace;
		}

		/// <summary>
		/// Uses the CurrentVersion key, or WinSAT only if that key cannot be opened. When BuildGUID
		/// exists, the build lab values and languages are joined with spaces. Otherwise adapter and
		/// pending data are used. On non-Windows platforms the key is null, so the result is " ( -
		/// pending_reboot:)".
		/// </summary>
		private static string GetOsBuild()
		{
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RegistryKey.GetValue(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
			using RegistryKey? key = OperatingSystem.IsWindows() ? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion") ?? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\WinSAT") : null;
			object? value1 = key?.GetValue("BuildGUID");
			if (value1 is not null)
			{
				object? value2 = key!.GetValue("BuildLab", "");
				object? value3 = key.GetValue("BuildLabEx", "");
				object? value4 = key.GetValue("installedWin32Langs", "");
				return $"{value1} {value2} {value3} {value4}";
			}
			else
			{
				object? value5 = key?.GetValue("PrimaryAdapterString", "N/A");
				object? value6 = key?.GetValue("Available", "");
				string[]? values = key?.GetValue("PendingTestId")?.ToString()?.Split('.');
				// Example: a PendingTestId of "a.b.c" yields "b"; fewer than two parts yields an
				// empty string.
				string value7 = values?.Length >= 2 ? values[1] : "";
				return $"{value5} ({value7:C17} - pending_reboot:{value6})";
			}
#pragma warning restore CA1416
		}

		private static string GetOsVersion()
		{
			try
			{
				// Keeps three parts, so a version such as 10.0.19045.0 becomes "10.0.19045".
				return Environment.OSVersion.Version.ToString(3);
			}
			catch (UnauthorizedAccessException)
			{
				return string.Empty;
			}
			catch (InvalidOperationException)
			{
				return string.Empty;
			}
		}

		private static int GetTimeZoneOffset()
		{
			// Uses the base offset, which excludes daylight saving; UTC+05:30 gives 330 minutes.
			return (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
		}

		private static int? GetOsApiLevel()
		{
			return null;
		}

		public Device Build()
		{
			return new Device
			{
				SdkName = sdkName,
				SdkVersion = sdkVersion?.ToString() ?? string.Empty,
				Model = GetModel(),
				OemName = GetOemName(),
				OsName = "Windows",
				OsVersion = GetOsVersion(),
				Locale = locale ?? CultureInfo.CurrentCulture.Name,
				TimeZoneOffset = GetTimeZoneOffset(),
				ScreenSize = GetScreenSize(),
				AppVersion = appVersion?.ToString(appVersion.Build >= 0 ? 3 : 2) ?? string.Empty,
				AppBuild = appBuild ?? string.Empty,
				OsBuild = GetOsBuild(),
				OsApiLevel = GetOsApiLevel(),
				AppNamespace = GetNamespace(),
				CarrierCountry = GetCarrierCountry(),
			};
		}

		/// <summary>
		/// Only null or a two-character code is stored; a value such as "USA" is ignored and the
		/// previous code stays.
		/// </summary>
		public DeviceBuilder WithCountryCode(string? countryCode)
		{
			//from ISO3166-1 alpha-2 https://en.wikipedia.org/wiki/ISO_3166-1_alpha-2
			//https://docs.sentry.io/platforms/dotnet/enriching-events/context/#contexts
			if (countryCode is null || countryCode.Length == 2)
			{
				this.countryCode = countryCode;
			}

			return this;
		}

		public DeviceBuilder WithSdkVersion(Version version)
		{
			sdkVersion = version;
			return this;
		}

		public DeviceBuilder WithOemName(string? oemName)
		{
			this.oemName = oemName;
			return this;
		}

		public DeviceBuilder WithSdkName(string sdkName)
		{
			this.sdkName = sdkName;
			return this;
		}

		public DeviceBuilder WithAppBuild(string? build)
		{
			appBuild = build;
			return this;
		}

		public DeviceBuilder WithLocale(string? locale)
		{
			this.locale = locale;
			return this;
		}

		public DeviceBuilder WithAppVersion(Version version)
		{
			appVersion = version;
			return this;
		}

		public DeviceBuilder WithScreenSize(string? screenSize)
		{
			this.screenSize = screenSize;
			return this;
		}

		public DeviceBuilder WithDeviceModel(string? deviceModel)
		{
			this.deviceModel = deviceModel;
			return this;
		}

		/// <summary>
		/// Treats the placeholder "Unknown" like null and reports an empty model.
		/// </summary>
		private string GetModel()
		{
			try
			{
				return deviceModel is null or "Unknown" ? string.Empty : deviceModel;
			}
			catch (UnauthorizedAccessException)
			{
				return string.Empty;
			}
		}

		private string GetOemName()
		{
			try
			{
				return oemName is null or "Unknown" ? string.Empty : oemName;
			}
			catch (UnauthorizedAccessException)
			{
				return string.Empty;
			}
		}

		private string? GetScreenSize()
		{
			return screenSize;
		}

		private string? GetCarrierCountry()
		{
			return countryCode;
		}
	}
}
