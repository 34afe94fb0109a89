/*
 * JSON-backed "tun" section holding one integer under "fd".
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class TunSection : ConfigPropertyBase
    {
        private const string FD = "fd";

        /// <summary>
        /// Sets nothing, so "fd" stays absent until Fd is assigned.
        /// </summary>
        public TunSection() { }

        public TunSection(string source) : base(source) { }
        public TunSection(JObject source) : base(source) { }

        public int Fd
        {
            get => GetValue<int>(FD);
            set => Source[FD] = value;
        }
    }
}
