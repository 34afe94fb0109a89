/*
 * Reads and writes the fireshield settings JSON. Each property maps to one key of Source (enabled,
 * services, alert_page, categories or domains) through the base class's typed getters and setters.
 * ConfigPatcher builds one from the service's text via the string constructor, then reads it to
 * fill viper's categorization and plugin chain.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    internal sealed class FireshieldConfiguration : ConfigPropertyBase
    {
        private const string ENABLED = "enabled";
        private const string SERVICES = "services";
        private const string ALERTPAGE = "alert_page";
        private const string CATEGORIES = "categories";
        private const string DOMAINS = "domains";

        /// <summary>
        /// Defaults: disabled, with an empty services list, alert page, category list and domains
        /// section.
        /// </summary>
        public FireshieldConfiguration()
        {
            Enabled = false;
            Services = new ConfigArray<string>();
            AlertPage = new Section.AlertPage();
            Categories = new ConfigArray<FireshieldCategoriesSection>();
            Domains = new FireshieldDomainsSection();
        }

        public FireshieldConfiguration(string source) : base(source) { }

        public bool Enabled
        {
            get { return GetValue<bool>(ENABLED); }
            set { Source[ENABLED] = value; }
        }

        public IConfigArray<string> Services
        {
            get { return GetStringArray(SERVICES); }
            set { Source[SERVICES] = ToJson(value); }
        }

        public Section.AlertPage AlertPage
        {
            get { return GetObject<Section.AlertPage>(ALERTPAGE); }
            // Assigning null stores JSON null under alert_page rather than removing the key; the
            // Domains setter behaves the same way.
            set { Source[ALERTPAGE] = value?.Source; }
        }

        public IConfigArray<FireshieldCategoriesSection> Categories
        {
            get { return GetArray<FireshieldCategoriesSection>(CATEGORIES); }
            set { Source[CATEGORIES] = ToJson(value); }
        }

        public FireshieldDomainsSection Domains
        {
            get { return GetObject<FireshieldDomainsSection>(DOMAINS); }
            set { Source[DOMAINS] = value?.Source; }
        }
    }
}
