/*
 * Edits the fireshield JSON config through a ConfigFileManager it owns. Each edit method parses
 * the current config, using the template when the config is empty, then changes one section: the
 * "categories" array, the "domains" object, the "services" array, "enabled" or "alert_page". It
 * then saves the whole document, which also refreshes the manager's cache. When a section an edit
 * needs is missing, most methods return without saving; EnsureCategoryRules instead creates
 * "domains".
 */
namespace UnifiedSDK.Core.Model.Fireshield
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class FireshieldService
    {
        /// <summary>
        /// Each service has its own manager and so its own cache; two services in one process do
        /// not see each other's unsaved state.
        /// </summary>
        private readonly ConfigFileManager configFileManager = new ConfigFileManager();

        public string GetFireshieldConfig()
        {
            return this.configFileManager.GetFireshieldConfig();
        }

        /// <summary>
        /// Because the existence check treats an empty file as missing, this also fills a
        /// zero-length file.
        /// </summary>
        public void CreateIfNoExists(string fireshieldConfig)
        {
            if (this.configFileManager.FireshieldConfigExists())
            {
                return;
            }

            this.configFileManager.SaveFireshieldConfig(fireshieldConfig);
        }

        public void ReplaceFireshieldConfig(string newFireshieldConfig)
        {
            this.configFileManager.SaveFireshieldConfig(newFireshieldConfig);
        }

        /// <summary>
        /// The config read falls through cache, file and template, so it is empty only when those
        /// sources are empty; in that case the template is saved.
        /// </summary>
        public void EnsureFireshieldConfig()
        {
            string config = this.configFileManager.GetFireshieldConfig();
            if (!string.IsNullOrEmpty(config))
            {
                return;
            }

            string templateConfig = this.configFileManager.GetFireshieldConfigTemplate();
            // The parse and ToString round trip checks that the template is valid JSON and stores
            // it in Json.NET's indented form.
            var parsedConfig = JObject.Parse(templateConfig);
            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// For name "ads" and BlockDns, adds {"category":"ads","type":"block_dns"} to "categories"
        /// and an empty "ads" list under "domains" when they are absent. A null name or type
        /// changes nothing.
        /// </summary>
        public void EnsureCategory(
            string categoryName,
            FireshieldCategoryType fireshieldCategoryType)
        {
            if (string.IsNullOrEmpty(categoryName)
                || fireshieldCategoryType == null)
            {
                return;
            }

            JObject parsedConfig = this.GetParsedConfig();
            JToken categoriesJToken = parsedConfig?["categories"];
            if (categoriesJToken == null)
                return;

            // exist, replace value
            JToken category = categoriesJToken.Children().FirstOrDefault(
                x =>
                ((string)x.SelectToken("category")).Equals(categoryName, StringComparison.OrdinalIgnoreCase));
            // The category lookup ignores case, so "Ads" updates an existing "ads" entry instead
            // of adding another.
            if (category == null)
            {
                ((JArray)categoriesJToken).Add(new JObject(
                    new JProperty("category", categoryName),
                    new JProperty("type", fireshieldCategoryType?.Value)));
            }
            else
            {
                category["type"] = fireshieldCategoryType.Value;
            }

            // Domains keys are matched with exact case, unlike the category lookup above; if
            // "domains" is absent, no list is added.
            JToken domainsJToken = parsedConfig?["domains"];
            if (domainsJToken != null && domainsJToken[categoryName] == null)
                ((JObject)domainsJToken).Add(new JProperty(categoryName, new JArray()));

            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// Removes the first category whose name matches without regard to case, plus the domains
        /// key with that exact spelling; it saves even when nothing matched.
        /// </summary>
        public void RemoveCategory(string categoryName)
        {
            JObject parsedConfig = this.GetParsedConfig();
            JToken categoriesJToken = parsedConfig?["categories"];
            if (categoriesJToken == null)
                return;

            JToken category = categoriesJToken
                   .Children().FirstOrDefault(
                x => ((string)x.SelectToken("category")).Equals(categoryName, StringComparison.OrdinalIgnoreCase));
            category?.Remove();
            ((JObject)parsedConfig?["domains"])?.Remove(categoryName);

            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// Replaces the category's whole rule list rather than merging: rules ["a.com","b.com"] for
        /// "ads" give "domains": {"ads":["a.com","b.com"]}.
        /// </summary>
        public void EnsureCategoryRules(
            string categoryName,
            IEnumerable<string> categoryRules)
        {
            JObject parsedConfig = this.GetParsedConfig();
            JToken domains = parsedConfig?["domains"];
            if (domains == null)
            {
                parsedConfig?.Add(new JProperty("domains", new JObject()));
                domains = (JObject)parsedConfig?["domains"];
            }

            // On this early return, a "domains" object added just above is dropped unsaved.
            if (string.IsNullOrEmpty(categoryName) || categoryRules == null)
            {
                return;
            }

            if (domains[categoryName] == null)
            {
                ((JObject)domains).Add(new JProperty(categoryName, new JArray(categoryRules)));
            }
            else
            {
                domains[categoryName] = new JArray(categoryRules);
            }

            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// Only the domain list goes; the entry in "categories" stays.
        /// </summary>
        public void RemoveCategoryRules(string categoryName)
        {
            JObject parsedConfig = this.GetParsedConfig();
            ((JObject)parsedConfig?["domains"])?.Remove(categoryName);
            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// Adds a service name once; the duplicate check ignores case, and nothing is saved when
        /// the name is already present or "services" is absent.
        /// </summary>
        public void AddService(string serviceDatabaseName)
        {
            JObject parsedConfig = this.GetParsedConfig();
            JToken servicesJToken = parsedConfig?["services"];
            if ((servicesJToken == null) ||
                servicesJToken.Any(x => ((string)x).Equals(serviceDatabaseName, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            ((JArray)parsedConfig?["services"])?.Add(serviceDatabaseName);

            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void RemoveService(string serviceDatabaseName)
        {
            JObject parsedConfig = this.GetParsedConfig();
            JToken servicesJToken = parsedConfig?["services"];
            if (servicesJToken == null)
                return;

            // Match ignores case; the document is saved whether or not a service was found.
            JToken service = servicesJToken.FirstOrDefault(
                x => ((string)x).Equals(serviceDatabaseName, StringComparison.OrdinalIgnoreCase));
            ((JArray)parsedConfig?["services"]).Remove(service);

            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// Setting through the indexer adds "enabled" if the config lacks it.
        /// </summary>
        public void EnableFireshield(bool enabled)
        {
            JObject parsedConfig = this.GetParsedConfig();
            parsedConfig["enabled"] = enabled;
            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        /// <summary>
        /// Needs an existing "alert_page" object and overwrites only its "domain" and "path"
        /// fields.
        /// </summary>
        public void ConfigureAlertPage(string domain, string path)
        {
            JObject parsedConfig = this.GetParsedConfig();
            JToken alertPageJToken = parsedConfig?["alert_page"];
            if (alertPageJToken == null)
                return;

            alertPageJToken["domain"] = domain;
            alertPageJToken["path"] = path;

            this.configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void DeleteFireshieldConfig()
        {
            this.configFileManager.DeleteFireshieldConfig();
        }

        /// <summary>
        /// Falls back to the template only for an empty config; invalid JSON makes JObject.Parse
        /// throw.
        /// </summary>
        private JObject GetParsedConfig()
        {
            string fireshieldConfig = this.configFileManager.GetFireshieldConfig();

            return JObject.Parse(string.IsNullOrEmpty(fireshieldConfig)
                ? this.configFileManager.GetFireshieldConfigTemplate()
                : fireshieldConfig);
        }
    }
}
