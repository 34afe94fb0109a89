/*
 * Keeps the fireshield JSON config in a file named "fireshield" under a shared application-data
 * folder, with an in-memory copy that reads check before the disk. The static constructor builds
 * that folder path and creates the folder before any instance or static member is used. Reads fall
 * back to an embedded resource template, which is never written to disk here. A separate static
 * method splits the "domains" object of a JSON patch into one plain-text file per key, with one
 * address per line.
 */
namespace UnifiedSDK.Core.Model.Fireshield
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.IO;
    using UnifiedSDK.Core.Properties;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ConfigFileManager
    {
        /// <summary>
        /// Full path of the config file, fixed at construction from ConfigPath.
        /// </summary>
        private readonly string fireshieldConfigPath;

        /// <summary>
        /// Cached copy set by SaveFireshieldConfig and reset to empty by DeleteFireshieldConfig;
        /// reads treat an empty value as "not cached".
        /// </summary>
        private string fireshieldConfig;

        static ConfigFileManager()
        {
            ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UnifiedSDK.Service");

            // CreateDirectory does nothing when the folder already exists, so running this on
            // every start is harmless.
            Directory.CreateDirectory(ConfigPath);
        }

        public ConfigFileManager()
        {
            this.fireshieldConfigPath = Path.Combine(ConfigPath, "fireshield");
        }

        public static string ConfigPath { get; }

        /// <summary>
        /// For a patch {"domains":{"ads":["a.com","b.com"]}} it writes a file named after "ads"
        /// (passed through RemoveIllegalCharacters) holding two lines, overwriting any earlier
        /// file; an empty patch or one without "domains" writes nothing.
        /// </summary>
        public static async Task EnsureFileRules(string fireshieldPatch)
        {
            await Task.Run(() =>
            {
                if (string.IsNullOrEmpty(fireshieldPatch))
                {
                    return;
                }

                JToken domainsJToken = JObject.Parse(fireshieldPatch)?["domains"];

                if (domainsJToken == null)
                {
                    return;
                }

                foreach (var item in (JObject)domainsJToken)
                {
                    var entry = new DomainRule { Category = item.Key, DomainAddresses = item.Value.ToObject<List<string>>() };
                    var path = Path.Combine(ConfigPath, entry.Category.RemoveIllegalCharacters());

                    File.WriteAllLines(path, entry.DomainAddresses);
                }

                return;
            }).ConfigureAwait(false);
        }

        public string GetFireshieldConfigTemplate()
        {
            return Resources.Fireshield_json;
        }

        public void SaveFireshieldConfig(string config)
        {
            this.fireshieldConfig = config;
            File.WriteAllText(this.fireshieldConfigPath, config);
        }

        public bool FireshieldConfigExists()
        {
            FileInfo info = new FileInfo(this.fireshieldConfigPath);

            // An empty file counts as missing, so callers that create the config only when it is
            // absent will overwrite a zero-length file.
            return info.Exists && info.Length > 0;
        }

        public string GetFireshieldConfig()
        {
            // The cache wins over the file, so changes made to the file outside this instance are
            // not seen once a value is cached.
            if (!string.IsNullOrEmpty(this.fireshieldConfig))
            {
                return this.fireshieldConfig;
            }

            if (!File.Exists(this.fireshieldConfigPath))
            {
                return this.GetFireshieldConfigTemplate();
            }

            return File.ReadAllText(this.fireshieldConfigPath);
        }

        public void DeleteFireshieldConfig()
        {
            this.fireshieldConfig = string.Empty;
            // The cache is cleared first, so later reads go to disk and, with the file gone,
            // return the template.
            File.Delete(this.fireshieldConfigPath);
        }
    }

    /// <summary>
    /// Holds one category key with its address list while EnsureFileRules writes that category's
    /// file.
    /// </summary>
    internal class DomainRule
    {
        [System.Runtime.Serialization.DataMember]
        internal string Category { get; set; }

        [System.Runtime.Serialization.DataMember]
        internal List<string> DomainAddresses { get; set; }
    }
}
