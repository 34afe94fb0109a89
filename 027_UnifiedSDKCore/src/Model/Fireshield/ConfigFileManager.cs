/*
 * Keeps the Fireshield configuration as a JSON file in a shared application-data folder, and
 * writes one rule file per category taken from a patch. The static constructor creates that folder
 * before any member runs, so later writes need not check for it. Each instance caches the last
 * saved config in memory, and reads prefer that cache, then the file, then a bundled template.
 * EnsureFileRules is static and touches none of the instance state.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnifiedSDK.Core;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Properties;
using UnifiedSDK.Core.RPC.Fireshield;

namespace UnifiedSDK.Core.Model.Fireshield
{
    public class ConfigFileManager
    {
        private static readonly string _privateAdguardDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrivateAdguard");

        /// <summary>
        /// Directory that holds the Fireshield configuration and the category rule files
        /// </summary>
        public static string ConfigPath => _privateAdguardDirectory;

        static ConfigFileManager()
        {
            Directory.CreateDirectory(ConfigPath);
        }

        public ConfigFileManager()
        {
            _fireshieldConfigPath = Path.Combine(ConfigPath, "FireshieldConfig.json");
        }

        /// <summary>
        /// Runs on a thread-pool task; a null or empty patch, or one without a Rules value, writes
        /// nothing.
        /// </summary>
        public static async Task EnsureFileRules(string fireshieldPatch)
        {
            await Task.Run(() =>
            {
                if (string.IsNullOrEmpty(fireshieldPatch))
                    return;

                // The cast throws if Rules is present but is not a JSON object.
                var rules = (JObject)JObject.Parse(fireshieldPatch)?["Rules"];
                if (rules == null)
                    return;

                foreach (var categoryDomains in rules)
                {
                    var rulesData = new ApplicationDomains
                    {
                        Category = categoryDomains.Key,
                        DomainAddresses = categoryDomains.Value.ToObject<System.Collections.Generic.List<string>>()
                    };
                    // Each category key, passed through RemoveIllegalCharacters, names a file
                    // holding one domain per line, and WriteAllLines replaces any earlier file of
                    // that name.
                    System.IO.File.WriteAllLines(Path.Combine(ConfigPath, rulesData.Category.RemoveIllegalCharacters()), rulesData.DomainAddresses);
                }
            }).ConfigureAwait(false);
        }

        private readonly string _fireshieldConfigPath;
        private string _config;

        public string GetFireshieldConfigTemplate() => Resources.Fireshield_json;

        public void SaveFireshieldConfig(string config)
        {
            _config = config;
            File.WriteAllText(_fireshieldConfigPath, config);
        }

        public bool FireshieldConfigExists()
        {
            var fileInfo = new FileInfo(_fireshieldConfigPath);

            // A zero-length file counts as missing.
            return fileInfo.Exists && fileInfo.Length > 0;
        }

        public string GetFireshieldConfig()
        {
            // An empty cache, as DeleteFireshieldConfig leaves it, falls through to the file and
            // then to the template.
            if (!string.IsNullOrEmpty(_config)) return _config;

            if (File.Exists(_fireshieldConfigPath))
                return File.ReadAllText(_fireshieldConfigPath);

            return GetFireshieldConfigTemplate();
        }

        public void DeleteFireshieldConfig()
        {
            // Clearing the cache stops GetFireshieldConfig from handing back the deleted content.
            _config = string.Empty;
            File.Delete(_fireshieldConfigPath);
        }
    }
}
