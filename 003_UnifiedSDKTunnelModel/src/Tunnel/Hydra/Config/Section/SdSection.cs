/*
 * JSON-backed section with three nested sections under "file", "routes" and "session". The
 * parameterless constructor creates all three. RoutesSection and SessionSection also create their
 * own children, so a new instance already holds a nested tree of empty sections.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class SdSection : ConfigPropertyBase
    {
        private const string FILE = "file";
        private const string ROUTES = "routes";
		private const string SESSION = "session";
        /// <summary>
        /// Builds the file, routes and session children in turn. Each setter stores that child's
        /// JSON object under its key.
        /// </summary>
        public SdSection()
        {
            File = new FileSection();
            Routes = new RoutesSection();
            Session = new SessionSection();
        }
        public SdSection(string source) : base(source) { }
        public SdSection(JObject source) : base(source) { }

        /// <summary>
        /// The getter wraps whatever object sits under "file". The setter writes the child's JSON
        /// object, or null.
        /// </summary>
        public FileSection File
        {
            get => GetObject<FileSection>(FILE);
            set => Source[FILE] = value?.Source;
        }

        public RoutesSection Routes
        {
            get => GetObject<RoutesSection>(ROUTES);
            set => Source[ROUTES] = value?.Source;
        }

        public SessionSection Session
        {
            get => GetObject<SessionSection>(SESSION);
            set => Source[SESSION] = value?.Source;
        }
    }
}
