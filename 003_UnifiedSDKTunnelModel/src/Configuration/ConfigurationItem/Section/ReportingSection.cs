using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Tunnel.Model.Configuration.ConfigurationItem.Section
{
    /// <summary>
    /// Reporting part of the SDK configuration: the telemetry topic and the report endpoint URLs.
    /// </summary>
    internal sealed class ReportingSection : ConfigPropertyBase
    {
        private const string TOPIC = "topic";
        private const string URLS = "urls";

        public ReportingSection() : base()
        {
            // An empty topic tells ApplySdkConfiguration to keep the current topic.
            Topic = string.Empty;
            Urls = new ConfigArray<string>();
        }

        public ReportingSection(string source) : base(source)
        {
        }

        public ReportingSection(JObject source) : base(source)
        {
        }

        /// <summary>
        /// Article of reporting.Topic, it is tag of request.
        /// Meaning: Use for tracking server to know which service(Config, Backend...) failed.
        /// Example: "sdks-backend", "sdks-config".
        /// </summary>
        internal string Topic
        {
            get => GetValue<string>(TOPIC);
            set => Source[TOPIC] = value;
        }

        internal IConfigArray<string> Urls
        {
            get => GetStringArray(URLS);
            set => Source[URLS] = ToJson(value);
        }
    }
}
