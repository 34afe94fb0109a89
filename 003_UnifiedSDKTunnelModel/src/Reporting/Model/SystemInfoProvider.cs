/*
 * Collects device details for reporting once, in the static constructor, and exposes them as
 * read-only properties that stay fixed for the life of the process. The OS caption and
 * manufacturer come from the first Win32_OperatingSystem instance through WMI; language and
 * version come from .NET.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;

namespace UnifiedSDK.Tunnel.Model.Reporting.Model
{
    public static class SystemInfoProvider
    {
        private const string OsPropertiesPath = "Win32_OperatingSystem";

        static SystemInfoProvider()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            DeviceOs = GetSystemProperty(OsPropertiesPath, "Caption");
            // Builds major.minor.build, so a version 10.0.19045.0 becomes "10.0.19045".
            OsVersion = $"{osInfo.Version.Major}.{osInfo.Version.Minor}.{osInfo.Version.Build}";
            DeviceManufacturer = GetSystemProperty(OsPropertiesPath, "Manufacturer");
            // Two-letter code of the UI culture, such as "en" for English cultures.
            DeviceLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            DevicePlatform = "Windows";
        }

        public static string DevicePlatform { get; }

        public static string DeviceManufacturer { get; }

        public static string DeviceLanguage { get; }

        public static string DeviceOs { get; }

        public static string OsVersion { get; }

        private static string GetSystemProperty(string searchPath, string propertyName)
        {
            // WMI exists on Windows only; elsewhere the value is unknown, as when WMI fails.
            if (!OperatingSystem.IsWindows())
            {
                return "Unknown";
            }

            using var systemInfo = new ManagementClass(searchPath);

            try
            {
                var searchResult = systemInfo.GetInstances();
                // Takes the property from the first instance only; no instance or a null value
                // gives "Unknown".
                string propertyValue = searchResult
                    .Cast<ManagementObject>()
                    .Select(x => x.GetPropertyValue(propertyName))
                    .FirstOrDefault()?.ToString() ?? "Unknown";

                return propertyValue;
            }
            catch (ManagementException)
            {
                return "Unknown";
            }
        }
    }
}
