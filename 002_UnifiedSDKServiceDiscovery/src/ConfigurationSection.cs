/*
 * Describes one configuration section, found by a SectionKey of name, version and optional IDs,
 * that holds either a value or an error.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Collections.Generic;

    public class ConfigurationSection
    {
        private string value;

        public ConfigurationSection(SectionKey key, string value, ConfigurationSectionError error)
        {
            this.Key = key;
            this.Value = value;
            this.Error = error;
        }

        public SectionKey Key { get; private set; }

        public string Value
        {
            // Throws InvalidOperationException whenever Error is not None, so callers must check
            // Error before reading Value, even though the constructor still stores the value.
            get => this.Error == ConfigurationSectionError.None ? this.value : throw new InvalidOperationException("Cannot use the section Value when the Error is not None.");

            private set => this.value = value;
        }

        public ConfigurationSectionError Error { get; private set; }
    }

    public class SectionKey
    {
        public SectionKey(string sectionName, string version, IReadOnlyList<string>? ids = null)
        {
            this.SectionName = sectionName;
            this.Version = version;
            // Copies ids into a new array so later changes to the caller's list do not reach IDs;
            // null stays null.
            this.IDs = ids != null ? new List<string>(ids).ToArray() : null;
        }

        public string SectionName { get; private set; }

        public string Version { get; private set; }

        public IReadOnlyList<string>? IDs { get; private set; }
    }
}
