/*
 * Typed view over the sdk_config JSON, exposing the backend_urls string array and the reporting
 * section through ConfigPropertyBase helpers. The parameterless constructor fills empty defaults,
 * and the string constructor wraps the given JSON.
 */
using UnifiedSDK.Tunnel.Model.Configuration.ConfigurationItem.Section;

namespace UnifiedSDK.Tunnel.Model.Configuration.ConfigurationItem
{
    internal sealed class SdkRemoteConfiguration : ConfigPropertyBase
    {
        private const string BACKENDURLS = "backend_urls";
        private const string REPORTING = "reporting";

        public SdkRemoteConfiguration() : base()
        {
            BackendUrls = new ConfigArray<string>();
            Reporting = new ReportingSection();
        }

        public SdkRemoteConfiguration(string source) : base(source)
        {
        }

        public IConfigArray<string> BackendUrls
        {
            get => GetStringArray(BACKENDURLS);
            set => Source[BACKENDURLS] = ToJson(value);
        }

        public ReportingSection Reporting
        {
            get => GetObject<ReportingSection>(REPORTING);
            // Assigning null stores null under the reporting key.
            set => Source[REPORTING] = value?.Source;
        }

    }
}
