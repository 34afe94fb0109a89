/*
 * JSON-backed "start" section made of two integer arrays. Each array is read through GetIntArray
 * and written back through ToJson.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class StartSection : ConfigPropertyBase
    {
        private const string MINMAXDELAYNEXTSECTION = "min_max_delay_next_section";
        private const string MINMAXSTARTIPS = "min_max_start_ips";

        /// <summary>
        /// Both arrays start empty rather than absent.
        /// </summary>
        public StartSection()
        {
            MinMaxDelayNextSection = new ConfigArray<int>();
            MinMaxStartIps = new ConfigArray<int>();
        }

        public StartSection(string source) : base(source) { }
        public StartSection(JObject source) : base(source) { }

        /// <summary>
        /// The key names use snake_case, unlike the hyphenated keys in other sections.
        /// </summary>
        public IConfigArray<int> MinMaxDelayNextSection
        {
            get => GetIntArray(MINMAXDELAYNEXTSECTION);
            set => Source[MINMAXDELAYNEXTSECTION] = ToJson(value);
        }
        public IConfigArray<int> MinMaxStartIps
        {
            get => GetIntArray(MINMAXSTARTIPS);
            set => Source[MINMAXSTARTIPS] = ToJson(value);
        }
    }
}
