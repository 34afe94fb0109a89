/*
 * JSON-backed "session" section with nested "continue" and "start" sections. The parameterless
 * constructor creates both of them.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class SessionSection : ConfigPropertyBase
    {
        private const string CONTINUE = "continue";
        private const string START = "start";

        /// <summary>
        /// Creates the continue section first, then the start section. StartSection in turn adds
        /// two empty int arrays.
        /// </summary>
        public SessionSection()
        {
            Continue = new ContinueSection();
            Start = new StartSection();
        }
        public SessionSection(string source) : base(source) { }
        public SessionSection(JObject source) : base(source) { }

        /// <summary>
        /// The setter stores the child's JSON object, or null when no section is given.
        /// </summary>
        public ContinueSection Continue
        {
            get => GetObject<ContinueSection>(CONTINUE);
            set => Source[CONTINUE] = value?.Source;
        }

        public StartSection Start
        {
            get => GetObject<StartSection>(START);
            set => Source[START] = value?.Source;
        }

    }
}
