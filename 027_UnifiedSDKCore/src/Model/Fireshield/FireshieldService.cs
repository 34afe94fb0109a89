/*
 * Reads, edits and writes the Fireshield JSON configuration through a ConfigFileManager created in
 * the constructor. Each section-editing method loads the stored config, falling back to the
 * template when the stored text is null or empty, and parses it as a JObject. It then changes one
 * section (categories, category_rules, enabled_services, enable_fireshield or alert_page_config)
 * and saves the whole document back as indented JSON. Only the manager is held between calls, so
 * each edit reloads what the previous one saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Model.Fireshield;

namespace UnifiedSDK.Core.Model.Fireshield
{
    public class FireshieldService
    {
        private readonly ConfigFileManager _config;

        public FireshieldService()
        {
            _config = new ConfigFileManager();
        }

        public string GetFireshieldConfig()
        {
            return _config.GetFireshieldConfig();
        }

        /// <summary>
        /// Saves the given text only when the manager reports that no config exists. An existing
        /// config is left untouched even if its content differs.
        /// </summary>
        public void CreateIfNoExists(string fireshieldConfig)
        {
            if (_config.FireshieldConfigExists()) return;

            _config.SaveFireshieldConfig(fireshieldConfig);
        }

        public void ReplaceFireshieldConfig(string newFireshieldConfig)
        {
            _config.SaveFireshieldConfig(newFireshieldConfig);
        }

        /// <summary>
        /// Unlike CreateIfNoExists, this checks the content, so a config that exists but is empty
        /// is also replaced by the template, reformatted as indented JSON.
        /// </summary>
        public void EnsureFireshieldConfig()
        {
            if (string.IsNullOrEmpty(_config.GetFireshieldConfig()))
            {
                var defaultConfig = _config.GetFireshieldConfigTemplate();
                var formattedDefaultConfig = JObject.Parse(defaultConfig).ToString(Formatting.Indented);

                _config.SaveFireshieldConfig(formattedDefaultConfig);
            }
        }

        /// <summary>
        /// Adds or updates a category entry and makes sure it has a rules list. Names in categories
        /// are matched ignoring case, so ensuring "Ads" when "ads" exists changes the type of "ads"
        /// and keeps its spelling.
        /// </summary>
        public void EnsureCategory(string categoryName, FireshieldCategoryType fireshieldCategoryType)
        {
            if (string.IsNullOrEmpty(categoryName) || fireshieldCategoryType == (FireshieldCategoryType)null)
            {
                return;
            }

            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            var categoriesArray = fireshieldConfig?["categories"];

            // Without a categories section nothing is changed or saved.
            if (categoriesArray == null) return;

            var categoryToken = categoriesArray.Children()
                .FirstOrDefault(x => ((string)x.SelectToken("name")).Equals(categoryName, StringComparison.OrdinalIgnoreCase));

            // New entries store the type's Value string. For example, Bypass produces {"name":
            // categoryName, "type": "6"}.
            if (categoryToken == null)
            {
                ((JArray)categoriesArray).Add(new JObject(new JProperty("name", categoryName), new JProperty("type", fireshieldCategoryType?.Value)));
            }
            else
            {
                categoryToken["type"] = fireshieldCategoryType.Value;
            }

            // An empty rules array is added only when category_rules exists and has no property
            // with this exact name, so existing rules are kept.
            var categoryRulesObj = fireshieldConfig?["category_rules"];

            if (categoryRulesObj != null && categoryRulesObj[categoryName] == null)
            {
                ((JObject)categoryRulesObj).Add(new JProperty(categoryName, new JArray()));
            }

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Removes the first categories entry whose name matches ignoring case, plus the rules
        /// property with the exact given name, then saves. A category that is not found still leads
        /// to a save.
        /// </summary>
        public void RemoveCategory(string categoryName)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            var categoriesArray = fireshieldConfig?["categories"];

            if (categoriesArray == null) return;

            var categoryToken = categoriesArray.Children()
                .FirstOrDefault(x => ((string)x.SelectToken("name")).Equals(categoryName, StringComparison.OrdinalIgnoreCase));

            categoryToken?.Remove();

            ((JObject)fireshieldConfig?["category_rules"])?.Remove(categoryName);

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Sets the rule list for a category to the given sequence, creating the category_rules
        /// object first if it is absent.
        /// </summary>
        public void EnsureCategoryRules(string categoryName, IEnumerable<string> categoryRules)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();
            var categoryRulesObj = fireshieldConfig?["category_rules"];

            if (categoryRulesObj == null)
            {
                fireshieldConfig?.Add(new JProperty("category_rules", new JObject()));
                categoryRulesObj = fireshieldConfig?["category_rules"];
            }

            // This check runs after category_rules may have been added in memory. Returning here
            // skips the save, so that addition is not written.
            if (string.IsNullOrEmpty(categoryName) || categoryRules == null)
            {
                return;
            }

            if (categoryRulesObj[categoryName] == null)
            {
                ((JObject)categoryRulesObj).Add(new JProperty(categoryName, new JArray(categoryRules)));
            }
            else
            {
                // Assigning a new JArray replaces the previous rules instead of merging them, so
                // an empty sequence leaves an empty list.
                categoryRulesObj[categoryName] = new JArray(categoryRules);
            }

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        public void RemoveCategoryRules(string categoryName)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            ((JObject)fireshieldConfig?["category_rules"])?.Remove(categoryName);

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Appends the name to enabled_services only if no entry matches it ignoring case. A
        /// missing array or a duplicate returns without saving.
        /// </summary>
        public void AddService(string serviceDatabaseName)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            var enabledServices = fireshieldConfig?["enabled_services"];

            if (enabledServices == null || enabledServices.Any(x => ((string)x).Equals(serviceDatabaseName, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            ((JArray)fireshieldConfig?["enabled_services"])?.Add(serviceDatabaseName);

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Removes the first entry matching ignoring case and saves. It returns early only when
        /// enabled_services is missing.
        /// </summary>
        public void RemoveService(string serviceDatabaseName)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            var enabledServices = fireshieldConfig?["enabled_services"];

            if (enabledServices == null) return;

            var enabledService = enabledServices.FirstOrDefault(x => ((string)x).Equals(serviceDatabaseName, StringComparison.OrdinalIgnoreCase));

            ((JArray)fireshieldConfig?["enabled_services"]).Remove(enabledService);

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Writes enable_fireshield as a JSON boolean, creating the property if the document lacks
        /// it.
        /// </summary>
        public void EnableFireshield(bool enabled)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            fireshieldConfig["enable_fireshield"] = enabled;

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Overwrites domain and path inside alert_page_config. If that object is absent, nothing
        /// is changed or saved.
        /// </summary>
        public void ConfigureAlertPage(string domain, string path)
        {
            var fireshieldConfig = GetConfigOrTemplateAsJObject();

            var alertPageConfig = fireshieldConfig?["alert_page_config"];

            if (alertPageConfig == null) return;

            alertPageConfig["domain"] = domain;
            alertPageConfig["path"] = path;

            _config.SaveFireshieldConfig(fireshieldConfig.ToString(Formatting.Indented));
        }

        public void DeleteFireshieldConfig()
        {
            _config.DeleteFireshieldConfig();
        }

        /// <summary>
        /// Shared loader for the editing methods. A null or empty stored config falls back to the
        /// template, so the first edit saves the template together with that edit. Both branches
        /// use JObject.Parse, which throws on text that is not a JSON object.
        /// </summary>
        private JObject GetConfigOrTemplateAsJObject()
        {
            var config = _config.GetFireshieldConfig();

            JObject result;

            if (string.IsNullOrEmpty(config))
            {
                result = JObject.Parse(_config.GetFireshieldConfigTemplate());
            }
            else
            {
                result = JObject.Parse(config);
            }
            return result;
        }
    }
}
