// Written for the callers in 014 (no file held it): this installation: the product name, the
// assembly's version and release label, and a device hash made once (a random identifier kept in
// the settings file, hashed).
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Foundation.Common.Settings;

namespace Foundation.Sdk
{
    public sealed class ProductInstance : IProductInstance
    {
        public ProductInstance(string displayName, Assembly assembly, JsonSettingsStore store)
        {
            DisplayName = displayName;
            Version = assembly.GetName().Version;
            Release = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? Version.ToString();
            DeviceHash = new Lazy<string>(() =>
            {
                var deviceId = store.Setting<string>("DeviceId");

                if (string.IsNullOrEmpty(deviceId.Value))
                {
                    deviceId.Value = Guid.NewGuid().ToString("N");
                }

                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(deviceId.Value))).ToLowerInvariant();
            });
        }

        public string DisplayName { get; }

        public Version Version { get; }

        public string Release { get; }

        public Lazy<string> DeviceHash { get; }
    }
}
