/*
 * Keeps the Fireshield filter configuration as JSON files in the data directory. A client
 * configuration, built from requests or supplied whole, takes precedence over a remote one.
 * Per-category domain lists are written beside these files as separate rule files, named with the
 * lower-case configuration type as prefix. Every public entry point and most internal ones first
 * run CheckOldConfiguration, which migrates or wipes an older directory layout. Only after that do
 * they read or write files. Configurations may hold "##path##" markers that stand for the contents
 * of other files; FillDomainsFromFilesIfNecessary expands them only when a caller asks for a
 * filled configuration.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnifiedSDK.Core.RPC.Fireshield;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Properties;
using static UnifiedSDK.Tunnel.Model.Extensions.CommonExtensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield
{
    internal sealed class FireshieldService : IFireshield
    {
        /// <summary>
        /// Shared file names in the data directory: CreateCategoriesFile and
        /// CreateCategoryRulesFile write them, and rule-file cleanup and migration exclude them.
        /// </summary>
        private const string FireshieldCategoriesFileName = "fireshield-var-categories";
        private const string FireshieldCategoryRulesFileName = "fireshield-var-domains";

        private readonly SdkConfiguration configuration;

        public FireshieldService(SdkConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Reports Client whenever a client configuration file exists on disk, matching
        /// GetFireshieldConfig, where the client file wins over the remote one.
        /// </summary>
        internal FireshieldConfigurationType Type => File.Exists(configuration.ClientFireshieldConfigPath) ? FireshieldConfigurationType.Client : FireshieldConfigurationType.Remote;

        public void Enable() => SetEnabledAndSave(true);

        public void Disable() => SetEnabledAndSave(false);
        
        /// <summary>
        /// Starts from the saved client configuration, or from the bundled template if there is
        /// none, so keys the request does not cover are kept. It then overwrites enabled, services,
        /// categories, domains and the alert page fields.
        /// </summary>
        public void BuildFireshieldConfig(BuildFireshieldConfigRequest request)
        {
            CheckOldConfiguration();

            string configurationContent = ReadFireshieldConfigurationOrEmpty(configuration.ClientFireshieldConfigPath);
            if (string.IsNullOrEmpty(configurationContent))
            {
                configurationContent = Resources.fireshield;
            }

            JObject configurationJson = JObject.Parse(configurationContent);

            //enabled
            configurationJson["enabled"] = request.Enabled;

            //services
            configurationJson["services"] = JArray.FromObject(request.Services);

            //categories
            JArray categoriesArray = new JArray();
            foreach (Category category in request.Categories)
            {
                // Each category is written as an object holding its name and its type's
                // description string, not the enum value.
                string type = category.Type.GetDescription();
                categoriesArray.Add(new JObject { new JProperty("category", category.Name), new JProperty("type", type) });
            }

            configurationJson["categories"] = categoriesArray;

            //domains
            if (configurationJson["domains"] is null)
            {
                configurationJson.Add("domains", new JObject());
            }

            JObject domains = new JObject();
            foreach (CategoryRule categoryRule in request.CategoryRules)
            {
                // JObject.Add throws on a duplicate property name, so two rules with the same
                // CategoryName make the whole build fail before anything is saved.
                domains.Add(categoryRule.CategoryName, JArray.FromObject(categoryRule.Domains));
            }


            // Rule files for the client type are rewritten from the new domain map before the
            // configuration itself is saved.
            EnsureCategoryRuleFiles(domains, FireshieldConfigurationType.Client);
            configurationJson["domains"] = domains;

            //alert page
            if (configurationJson["alert_page"] is null)
            {
                configurationJson.Add("alert_page", new JObject());
            }

            JToken alertPageConfiguration = configurationJson["alert_page"];
            alertPageConfiguration["domain"] = request.AlertPageDomain;
            alertPageConfiguration["path"] = request.AlertPagePath;

            FileStorage.Save(configuration.ClientFireshieldConfigPath, configurationJson.ToString());
        }
        
        /// <summary>
        /// Unlike BuildFireshieldConfig, categories and domains are taken as given from the
        /// request, and no rule files are written here. If those values hold "##path##" markers,
        /// GetFireshieldConfig(true) replaces them later with the referenced files' contents.
        /// </summary>
        public void ApplyCustomFireshieldConfig(ApplyCustomFireshieldConfigRequest request)
        {
            CheckOldConfiguration();

            string configurationContent = ReadFireshieldConfigurationOrEmpty(configuration.ClientFireshieldConfigPath);
            if (string.IsNullOrEmpty(configurationContent))
            {
                configurationContent = Resources.fireshield;
            }

            JObject configurationJson = JObject.Parse(configurationContent);


            //enabled
            configurationJson["enabled"] = request.Enabled;

            //services
            configurationJson["services"] = JArray.FromObject(request.Services);

            // Categories
            configurationJson["categories"] = request.CategoriesFile;

            //domains
            configurationJson["domains"] = request.CategoryRulesFile;

            //alert page
            if (configurationJson["alert_page"] is null)
            {
                configurationJson.Add("alert_page", new JObject());
            }

            // alert_page was added just above if it was missing, so the indexer finds a JSON
            // object to set fields on.
            JToken alertPageConfiguration = configurationJson?["alert_page"];
            alertPageConfiguration["domain"] = request.AlertPageDomain;
            alertPageConfiguration["path"] = request.AlertPagePath;

            FileStorage.Save(configuration.ClientFireshieldConfigPath, configurationJson.ToString());
        }
        
        /// <summary>
        /// Returns the configuration text as stored, with any "##path##" markers left in place.
        /// </summary>
        public GetCurrentFireshieldConfigResponse GetCurrentFireshieldConfig()
        {
            CheckOldConfiguration();

            return new GetCurrentFireshieldConfigResponse(Core.RPC.MethodResponse.OK)
            {
                Configuration = GetFireshieldConfig(false)
            };
        }

        public void DeleteFireshieldConfig()
        {
            CheckOldConfiguration();

            // Deletes the client configuration and client rule files, plus the two shared category
            // files; remote files stay.
            DeleteSpecificFireshieldFiles(FireshieldConfigurationType.Client);
        }

        public void CreateCategoriesFile(CreateCategoriesFileRequest request)
        {
            FileStorage.Save(Path.Combine(configuration.FireshieldDataPath, FireshieldCategoriesFileName), request.CategoriesContent);
        }

        public void CreateCategoryRulesFile(CreateCategoryRulesFileRequest request)
        {
            FileStorage.Save(Path.Combine(configuration.FireshieldDataPath, FireshieldCategoryRulesFileName), request.CategoryRulesContent);
        }

        /// <summary>
        /// Reads the client configuration first and falls back to the remote one; both missing
        /// gives an empty string. With fillConfig set, file markers are expanded, which throws if a
        /// referenced file is absent.
        /// </summary>
        internal string GetFireshieldConfig(bool fillConfig)
        {
            CheckOldConfiguration();

            string config = ReadFireshieldConfigurationOrEmpty(configuration.ClientFireshieldConfigPath);
            if (string.IsNullOrEmpty(config))
            {
                config = ReadFireshieldConfigurationOrEmpty(configuration.RemoteFireshieldConfigPath);
            }

            if (!fillConfig)
            {
                return config;
            }

            return FillDomainsFromFilesIfNecessary(config);
        }

        /// <summary>
        /// Any failure, whether unreadable JSON or an "enabled" value that cannot be cast to bool,
        /// counts as disabled rather than propagating. The unfilled configuration is read, so
        /// missing referenced files do not matter here.
        /// </summary>
        internal bool IsFirehieldEnabled()
        {
            try
            {
                string config = GetFireshieldConfig(false);
                if (string.IsNullOrEmpty(config))
                {
                    return false;
                }

                JObject configJson = JObject.Parse(config);
                JToken enabled = configJson["enabled"];
                return enabled != null && (bool)enabled;
            }
            catch
            {
                return false;
            }
        }

        internal void ApplyFireshieldConfig(string config, FireshieldConfigurationType type)
        {
            CheckOldConfiguration();

            // An empty configuration means removal: every file for this type is deleted, and
            // nothing is saved.
            if (string.IsNullOrEmpty(config))
            {
                DeleteSpecificFireshieldFiles(type);
                return;
            }

            JObject jConfig = JObject.Parse(config);

            JToken domainToken = jConfig["domains"];
            JObject domainsObject = domainToken as JObject;
            if(domainsObject is not null)
            {
                //everything works as expected, since we have a json category mapping to rules.
                EnsureCategoryRuleFiles(domainsObject, type);
            }
            else if(domainToken is not null && domainToken?.Type == JTokenType.String && ((string)domainToken).Contains("##"))
            {
                //Covering the use case of a global fireshield slices file.
                //Let's grab the file the ## points to...
                string pattern = @"##(.*?)##";

                string inputString = (string)domainToken;

                // Match against the pattern
                Match match = Regex.Match(inputString, pattern);

                if (match.Success)
                {
                    // Extract the path between the ##
                    string filePath = match.Groups[1].Value;
                    // A relative name such as "slices.json" resolves to
                    // FireshieldDataPath/slices.json.
                    if (!Path.IsPathRooted(filePath))
                    {
                        //Go relative to the data path.
                        filePath = Path.Combine(configuration.FireshieldDataPath, filePath);
                    }

                    if(File.Exists(filePath))
                    {
                        String fileContent = File.ReadAllText(filePath);
                        JObject jFileContect = JObject.Parse(fileContent);
                        EnsureCategoryRuleFiles(jFileContect, type);
                    }
                    else
                    {
                        throw new FireshieldConfigurationException($"Fill fireshield domains from files error. File not found \"{filePath}\" for value {inputString}.");
                    }
                }
            }

            // The configuration text is saved unchanged, so markers stay in the file and are
            // expanded only when it is read back filled.
            string configurationPath = type.Equals(FireshieldConfigurationType.Remote) ? 
                configuration.RemoteFireshieldConfigPath : configuration.ClientFireshieldConfigPath;
            
            FileStorage.Save(configurationPath, config);
        }

        /// <summary>
        /// A missing file and an empty file both come back as an empty string, which every caller
        /// treats as "no configuration".
        /// </summary>
        private static string ReadFireshieldConfigurationOrEmpty(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            return File.ReadAllText(path);
        }

        /// <summary>
        /// Replaces each quoted "##path##" marker in the raw JSON text with the text of the file it
        /// names. The inserted text therefore has to be valid JSON in that position.
        /// </summary>
        private string FillDomainsFromFilesIfNecessary(string config)
        {
            if (string.IsNullOrEmpty(config) || !config.Contains("##"))
            {
                return config;
            }

            MatchCollection matchCollection = Regex.Matches(config, "\"?##[^#]*##\"");
            foreach (Match match in matchCollection.Cast<Match>())
            {
                Capture capture = match.Captures.Count == 0 ? null : match.Captures[0];
                if (capture is not null)
                {
                    string captureValue = capture.Value;
                    // Strips three characters from each end: "\"##rules.json##\"" becomes
                    // "rules.json".
                    string path = captureValue.Substring(3, captureValue.Length - 3 - 3); // Delete first \" ## signs and the last ## \" sign
                    if (!Path.IsPathRooted(path))
                    {
                        path = Path.Combine(configuration.FireshieldDataPath, path);
                    }

                    if (File.Exists(path))
                    {
                        string toReplace = File.ReadAllText(path);
                        // Every occurrence of the same marker is replaced at once, so later
                        // matches of it find nothing left to replace.
                        config = config.Replace(captureValue, toReplace);
                    }
                    else
                    {
                        throw new FireshieldConfigurationException($"Fill fireshield domains from files error. File not found \"{path}\" for value {captureValue}.");
                    }
                }
            }
            return config;
        }
        /// <summary>
        /// Only the client configuration can be toggled. Without one this throws rather than
        /// creating a file, and the remote configuration is never changed.
        /// </summary>
        private void SetEnabledAndSave(bool enabled)
        {
            CheckOldConfiguration();

            string configuration = ReadFireshieldConfigurationOrEmpty(this.configuration.ClientFireshieldConfigPath);
            if (string.IsNullOrEmpty(configuration))
            {
                throw new FireshieldConfigurationException("The client Fireshield configuration file does not created yet.");
            }

            JObject configurationJson = JObject.Parse(configuration);
            configurationJson["enabled"] = enabled;
            FileStorage.Save(this.configuration.ClientFireshieldConfigPath, configurationJson.ToString());
        }

        /// <summary>
        /// Writes a rule file for every category listed in the passed jObject and removes the rule files of the given type
        /// that are located in the fireshield dir but are not present in the config anymore. Rule files are named with the
        /// lower-case type as prefix (e.g. client_FS_Rule_ID).
        /// </summary>
        private void EnsureCategoryRuleFiles(JObject domains, FireshieldConfigurationType type)
        {
            // Cleanup only looks at files whose name contains this type's lower-case name. It
            // skips any name containing "fireshield" and the two shared category files.
            if (Directory.Exists(configuration.FireshieldDataPath))
            {
                var actualRulesFiles = domains.Properties().Select(p => p.Name.RemoveIllegalCharacters());
                foreach (var file in GetFireshieldFiles()
                    .Where(x => Path.GetFileName(x).Contains(type.GetLowerName(), StringComparison.OrdinalIgnoreCase))
                    .Where(x => !Path.GetFileName(x).Contains("fireshield", StringComparison.OrdinalIgnoreCase))
                    .Where(x => !Path.GetFileName(x).Equals(FireshieldCategoriesFileName, StringComparison.OrdinalIgnoreCase))
                    .Where(x => !Path.GetFileName(x).Equals(FireshieldCategoryRulesFileName, StringComparison.OrdinalIgnoreCase))
                    .Where(x => !actualRulesFiles.Contains(Path.GetFileName(x)))
                    )
                {
                    File.Delete(file);
                }
            }

            foreach (JProperty property in domains.Properties())
            {
                // A category whose value is not an array of strings, or is null, gets an empty
                // rule file.
                string[] categoryDomains = domains?[property.Name]?.ToObject<string[]>();
                // For the Client type, category "ads" is written to "<client lower name>_ads"
                // after RemoveIllegalCharacters, with one domain per line.
                string path = Path.Combine(configuration.FireshieldDataPath,
                    $"{type.GetLowerName()}_{property.Name.RemoveIllegalCharacters()}");

                FileStorage.Save(path, categoryDomains == null ? string.Empty : string.Join(Environment.NewLine, categoryDomains));
            }
        }

        /// <summary>
        /// Acts only when the data directory holds a file named exactly like the directory itself;
        /// otherwise it returns at once. When the shared category files are present, every other
        /// file gets the Client prefix, including that same-named file, so later calls return
        /// early. When they are absent, the whole directory is emptied and removed.
        /// </summary>
        private void CheckOldConfiguration()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(configuration.FireshieldDataPath);
            if (!directoryInfo.Exists || !File.Exists(Path.Combine(directoryInfo.FullName, directoryInfo.Name)))
            {
                return;
            }

            if (File.Exists(Path.Combine(configuration.FireshieldDataPath, $"{FireshieldCategoriesFileName}"))
                || File.Exists(Path.Combine(configuration.FireshieldDataPath, $"{FireshieldCategoryRulesFileName}")))
            {
                foreach (string file in GetFireshieldFiles())
                {
                    string fileName = Path.GetFileName(file);
                    if (!fileName.Equals($"{FireshieldCategoriesFileName}", StringComparison.Ordinal)
                        && !fileName.Equals($"{FireshieldCategoryRulesFileName}", StringComparison.Ordinal))
                    {
                        string newFilePath = Path.Combine(configuration.FireshieldDataPath, $"{FireshieldConfigurationType.Client.GetLowerName()}_{fileName}");
                        // A file whose prefixed name already exists is left where it is instead of
                        // overwriting the newer file.
                        if (!File.Exists(newFilePath))
                        {
                            File.Move(file, newFilePath);
                        }
                    }
                }
            }
            else
            {
                foreach (string file in GetFireshieldFiles())
                {
                    File.Delete(file);
                }

                Directory.Delete(configuration.FireshieldDataPath);
            }
        }

        private void DeleteSpecificFireshieldFiles(FireshieldConfigurationType type)
        {
            foreach (string file in GetFireshieldFiles())
            {
                string fileName = Path.GetFileName(file);
                // Matching is by substring and ignores case, so any file name containing the
                // type's lower-case name is removed, whatever else it contains.
                if (fileName.Contains(type.GetLowerName() ?? "", StringComparison.CurrentCultureIgnoreCase))
                {
                    File.Delete(file);
                }
            }

            if (type.Equals(FireshieldConfigurationType.Client))
            {
                File.Delete(Path.Combine(configuration.FireshieldDataPath, $"{FireshieldCategoriesFileName}"));
                File.Delete(Path.Combine(configuration.FireshieldDataPath, $"{FireshieldCategoryRulesFileName}"));
            }
        }

        /// <summary>
        /// A missing directory yields an empty array, so callers' loops simply run zero times.
        /// </summary>
        private string[] GetFireshieldFiles()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(configuration.FireshieldDataPath);
            if (!directoryInfo.Exists)
            {
                return [];
            }

            return Directory.GetFiles(configuration.FireshieldDataPath);
        }
    }
}
