/*
 * JSON-backed section that groups three nested sections under the hyphenated keys "dns-proxy" and
 * "generic-proxy" and the key "nat". The parameterless constructor creates all three, so a new
 * instance holds every child.
 */
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class ViperSection : ConfigPropertyBase
    {
        private const string DNSPROXY = "dns-proxy";
        private const string GENERICPROXY = "generic-proxy";
        private const string NAT = "nat";

        public ViperSection()
        {
            DnsProxy = new DnsProxySection();
            GenericProxy = new GenericProxySection();
            Nat = new NatSection();
        }

        public ViperSection(string source) : base(source) { }
        public ViperSection(JObject source) : base(source) { }

        /// <summary>
        /// The getter wraps the object under "dns-proxy". The setter stores the child's JSON
        /// object, or null when no section is given.
        /// </summary>
        public DnsProxySection DnsProxy
        {
            get => GetObject<DnsProxySection>(DNSPROXY);
            set => Source[DNSPROXY] = value?.Source;
        }

        /// <summary>
        /// The key is "generic-proxy" with a hyphen, so it must match exactly.
        /// </summary>
        public GenericProxySection GenericProxy
        {
            get => GetObject<GenericProxySection>(GENERICPROXY);
            set => Source[GENERICPROXY] = value?.Source;
        }

        public NatSection Nat
        {
            get => GetObject<NatSection>(NAT);
            set => Source[NAT] = value?.Source;
        }
    }
}
