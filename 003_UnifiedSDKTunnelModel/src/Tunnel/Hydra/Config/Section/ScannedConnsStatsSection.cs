/*
 * Internal JSON-backed settings for scanned-connection statistics: an enabled flag, a slide-window
 * file name, and the window length and precision. The parameterless constructor sets nothing;
 * CreateDefaultSection fills all four keys.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    internal sealed class ScannedConnsStatsSection : ConfigPropertyBase
    {
        private const string ENABLED = "enabled";
        private const string SLIDEWNDFILE = "slide-wnd-file";
        private const string SLIDEWNDLENGTH = "slide-wnd-length";
        private const string SLIDEWNDPRECISION = "slide-wnd-precision";

        public ScannedConnsStatsSection() { }

        public ScannedConnsStatsSection(string source) : base(source) { }
        public ScannedConnsStatsSection(JObject source) : base(source) { }

        /// <summary>
        /// Stored as an int rather than a bool; the default factory writes 1.
        /// </summary>
        public int Enabled
        {
            get => GetValue<int>(ENABLED);
            set => Source[ENABLED] = value;
        }
        public string SlideWndFile
        {
            get => GetValue<string>(SLIDEWNDFILE);
            set => Source[SLIDEWNDFILE] = value;
        }
        public int SlideWndLength
        {
            get => GetValue<int>(SLIDEWNDLENGTH);
            set => Source[SLIDEWNDLENGTH] = value;
        }
        public int SlideWndPrecision
        {
            get => GetValue<int>(SLIDEWNDPRECISION);
            set => Source[SLIDEWNDPRECISION] = value;
        }

        /// <summary>
        /// The only place in this type that supplies values. It writes file "scanned_connections",
        /// length 88200 and precision 1800 together, so a section built with the plain constructor
        /// holds none of these keys until they are set.
        /// </summary>
        public static ScannedConnsStatsSection CreateDefaultSection() => new ScannedConnsStatsSection
        {
            Enabled = 1,
            SlideWndFile = "scanned_connections",
            SlideWndLength = 88200,
            SlideWndPrecision = 1800
        };
    }
}
