/*
 * Keeps the tunnel engine's configuration as JSON in Source and exposes its three top-level
 * sections as typed objects, each property reading or writing one key. CreateHydraConfiguration
 * builds the full default tree, and the application version is the only value the caller supplies.
 * ConfigPatcher then edits that same JSON in place for text patches, proxy servers and fireshield
 * settings. ToString returns the resulting JSON text, so it reflects every patch applied before
 * the call.
 */
using System;
using Newtonsoft.Json;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    /// <summary>
    /// Typed view over the tunnel engine's root JSON, which has the sections "melrador", "modules" and
    /// "sd".
    /// </summary>
    public class HydraConfiguration : ConfigPropertyBase
    {
        /// <summary>
        /// Key names in the root object; the properties below read and write under exactly these
        /// keys.
        /// </summary>
        private const string MELRADOR = "melrador";
        private const string MODULES = "modules";
        private const string SD = "sd";

        /// <summary>
        /// Starts with empty melrador, modules and sd sections. The string constructor instead
        /// hands existing JSON text to the base class.
        /// </summary>
        public HydraConfiguration()
        {
            Melrador = new MelradorSection();
            Modules = new ModulesSection();
            Sd = new SdSection();
        }

        public HydraConfiguration(string source) : base(source) { }

        public MelradorSection Melrador
        {
            get { return GetObject<MelradorSection>(MELRADOR); }
            // Assigning null stores JSON null under the key rather than removing it; the same
            // holds for Modules and Sd.
            set { Source[MELRADOR] = value?.Source; }
        }

        public ModulesSection Modules
        {
            get { return GetObject<ModulesSection>(MODULES); }
            set { Source[MODULES] = value?.Source; }
        }

        public SdSection Sd
        {
            get { return GetObject<SdSection>(SD); }
            set { Source[SD] = value?.Source; }
        }

        /// <summary>
        /// Builds the default configuration tree. Only appVersion varies:
        /// Int32VersionSerializer.ToInt32 turns it into an int, which is written as decimal text
        /// into Tranceport's Version; every other value is fixed. The default route sections start
        /// as an empty array, so PatchMultiHopConfig adds proxies only to sections that arrive
        /// later, for example through a JSON patch.
        /// </summary>
        public static HydraConfiguration CreateHydraConfiguration(Version appVersion)
        {
            return new HydraConfiguration()
            {
                Melrador = new MelradorSection()
                {
                    ErrorRingSize = 255
                },
                Modules = new ModulesSection()
                {
                    Tranceport = new TranceportSection()
                    {
                        AuthString = string.Empty,
                        Backend = new BackendSection()
                        {
                            Flush = 1,
                            FlushType = 1,
                            MaxQueue = 262144,
                            Pools = new ConfigArray<BackendPoolsSection>()
                            {
                                new BackendPoolsSection()
                                {
                                    // The single backend pool. PatchMultiHopConfig edits the first
                                    // pool, so this one receives the proxy object, and its link
                                    // changes from "evssl" to "evssl_proxy".
                                    Allocate = 8,
                                    ErrorRingSize = 128,
                                    FrameSize = 8192,
                                    Id = 0,
                                    Implementation = "remote",
                                    Ip = "0.0.0.0",
                                    Link = "evssl",
                                    Port = 443,
                                    PreAllocation = 8,
                                    PreConnect = 8,
                                    SndBuffer = 1049576,
                                    StateRingSize = 24
                                }
                            }
                        },
                        Channel = string.Empty,
                        Dequeue = 1,
                        DequeueRing = 3,
                        Enqueue = 3,
                        EnqueueRing = 3,
                        Frontend = new FrontendSection()
                        {
                            Flush = 1,
                            FlushType = 1,
                            MaxQueue = 65536,
                            Pools = new ConfigArray<FrontendPoolsSection>()
                            {
                                new FrontendPoolsSection()
                                {
                                    Id = 3,
                                    Implementation = "local",
                                    Ip = "127.0.0.1",
                                    Link = "bev_lproxy",
                                    LtvClo = 10000,
                                    LtvEst = 3600000,
                                    MaxCnt = 1024,
                                    Port = 8083,
                                    PreAllocation = 512
                                },
                                new FrontendPoolsSection()
                                {
                                    Id = 5,
                                    Implementation = "local",
                                    Ip = "127.0.0.1",
                                    Link = "bev_gnrprx",
                                    LtvClo = 10000,
                                    LtvEst = 3600000,
                                    MaxCnt = 1024,
                                    Port = 8081,
                                    PreAllocation = 512
                                },
                                new FrontendPoolsSection()
                                {
                                    Id = 8,
                                    Implementation = "local",
                                    Ip = "172.31.0.1",
                                    Link = "packet",
                                    LtvClo = 5000,
                                    LtvEst = 180000,
                                    MaxCnt = 1024,
                                    PreAllocation = 512,
                                    PreConnect = 16
                                }
                            }
                        },
                        Hash = string.Empty,
                        MaxPostponed = 16777216,
                        ReorderStats = 100,
                        Ssl = new SslSection(),
                        Version = Int32VersionSerializer.ToInt32(appVersion).ToString(),
                        VlinkIdleTime = 10
                    },
                    Tun = new TunSection()
                    {
                        Fd = -1
                    },
                    Viper = new ViperSection()
                    {
                        DnsProxy = new DnsProxySection()
                        {
                            BypassIfName = "0.0.0.0",
                            DisableNrIp = 1,
                            FqdnToIpTableSize = "1024",
                            FqdnToNrIpTableSize = "1024",
                            ProxyRules = new ConfigArray<ProxyRuleSection>()
                            {
                                new ProxyRuleSection()
                                {
                                    // Several table sizes in the DNS proxy, generic proxy and NAT
                                    // sections are written as the string "1024" rather than as a
                                    // number.
                                    Type = "proxy_peer",
                                    Default = 1
                                }
                            },
                            SessionTableSize = "1024"
                        },
                        GenericProxy = new GenericProxySection()
                        {
                            BypassIfName = "0.0.0.0",
                            EnableVprHeaders = 1,
                            PluginChain = new ConfigArray<PluginChainSection>()
                            {
                                new PluginChainSection()
                                {
                                    // The only default plugin step. When the fireshield settings
                                    // are complete, PatchFireshieldConfig replaces this list with
                                    // "vpr-rules" followed by "gnrprx".
                                    Name = "gnrprx"
                                }
                            },
                            ProxyRules = new ConfigArray<ProxyRulesSection>()
                            {
                                new ProxyRulesSection()
                                {
                                    // Both default proxy rule lists hold one "proxy_peer" rule,
                                    // marked as the default.
                                    Default = 1,
                                    Type = "proxy_peer"
                                }
                            },
                            SessionTableSize = "1024"
                        },
                        Nat = new NatSection()
                        {
                            ConntrackTableMaxCount = "1024",
                            ConntrackTableSize = "1024",
                            IpToFqdnTableSize = "1024",
                            LogLevel = "ERROR",
                            NrIpToFqdnTableSize = "1024"
                        }
                    }
                },
                Sd = new SdSection()
                {
                    File = new FileSection()
                    {
                        ServerTimeCreated = 1688154566,
                        Version = "v1"
                    },
                    Routes = new RoutesSection()
                    {
                        Default = new DefaultSection()
                        {
                            Sections = new ConfigArray<ServersSection>()
                        }
                    },
                    Session = new SessionSection()
                    {
                        Continue = new ContinueSection()
                        {
                            Fuzz = 0,
                            MinMaxTransports = new MinMaxTransportsSection()
                            {
                                Max = new ConfigArray<int>() { 8 },
                                Min = new ConfigArray<int>() { 8 }
                            },
                            PercentNewTransportsPerFile = 50
                        },
                        Start = new StartSection()
                        {
                            MinMaxDelayNextSection = new ConfigArray<int>(),
                            MinMaxStartIps = new ConfigArray<int>() { 1, 3 }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Returns the whole configuration as JSON text, indented as Json.NET formats a token by
        /// default.
        /// </summary>
        public override string ToString()
        {
            return Source.ToString();
        }
    }
}
