/*
 * JSON-backed transport settings. They cover auth string, channel, hash and version strings;
 * nested backend, frontend and ssl sections; and integer settings for the enqueue and dequeue
 * queues, their "_r" counterparts, max postponed, reorder stats and vlink idle time. Every
 * property maps to one key in the backing Source object. Strings and objects are read with
 * GetValue and GetObject, integers with GetValue of int.
 */
using System.Security.AccessControl;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section
{
    public class TranceportSection : ConfigPropertyBase
    {
        private const string AUTHSTRING = "auth_string";
        private const string BACKEND = "backend";
        private const string CHANNEL = "channel";
        private const string DEQUEUE = "dequeue";
        private const string DEQUEUERING = "dequeue_r";
        private const string ENQUEUE = "enqueue";
        private const string ENQUEUERING = "enqueue_r";
        private const string FRONTEND = "frontend";
        private const string HASH = "hash";
        private const string MAXPOSTPONED = "max_postponed";
        private const string REORDERSTATS = "reorder_stats";
        private const string SSL = "ssl";
        private const string VERSION = "version";
        private const string VLINKIDLETIME = "vlink_idle_time";

        /// <summary>
        /// Sets each string to an empty string and creates each nested section. None of the integer
        /// keys is touched, so they stay absent until they are assigned.
        /// </summary>
        public TranceportSection()
        {
            AuthString = string.Empty;
            Backend = new BackendSection();
            Channel = string.Empty;
            Frontend = new FrontendSection();
            Hash = string.Empty;
            Ssl = new SslSection();
            Version = string.Empty;
        }

        public TranceportSection(string source) : base(source) { }
        public TranceportSection(JObject source) : base(source) { }

        /// <summary>
        /// The key is "auth_string".
        /// </summary>
        public string AuthString
        {
            get => GetValue<string>(AUTHSTRING);
            set => Source[AUTHSTRING] = value;
        }
        /// <summary>
        /// The setter stores the nested section's JSON object, or null when no section is given.
        /// </summary>
        public BackendSection Backend
        {
            get => GetObject<BackendSection>(BACKEND);
            set => Source[BACKEND] = value?.Source;
        }
        public string Channel
        {
            get => GetValue<string>(CHANNEL);
            set => Source[CHANNEL] = value;
        }
        /// <summary>
        /// Dequeue and DequeueRing map to two separate keys, "dequeue" and "dequeue_r". The same
        /// pairing holds for Enqueue and EnqueueRing.
        /// </summary>
        public int Dequeue
        {
            get => GetValue<int>(DEQUEUE);
            set => Source[DEQUEUE] = value;
        }
        public int DequeueRing
        {
            get => GetValue<int>(DEQUEUERING);
            set => Source[DEQUEUERING] = value;
        }
        public int Enqueue
        {
            get => GetValue<int>(ENQUEUE);
            set => Source[ENQUEUE] = value;
        }
        public int EnqueueRing
        {
            get => GetValue<int>(ENQUEUERING);
            set => Source[ENQUEUERING] = value;
        }
        public FrontendSection Frontend
        {
            get => GetObject<FrontendSection>(FRONTEND);
            set => Source[FRONTEND] = value?.Source;
        }
        public string Hash
        {
            get => GetValue<string>(HASH);
            set => Source[HASH] = value;
        }
        public int MaxPostponed
        {
            get => GetValue<int>(MAXPOSTPONED);
            set => Source[MAXPOSTPONED] = value;
        }
        public int ReorderStats
        {
            get => GetValue<int>(REORDERSTATS);
            set => Source[REORDERSTATS] = value;
        }
        /// <summary>
        /// A new section is created by the constructor; the setter stores its JSON object or null.
        /// </summary>
        public SslSection Ssl
        {
            get => GetObject<SslSection>(SSL);
            set => Source[SSL] = value?.Source;
        }
        public string Version
        {
            get => GetValue<string>(VERSION);
            set => Source[VERSION] = value;
        }
        /// <summary>
        /// Maps to "vlink_idle_time" and is stored as a plain int.
        /// </summary>
        public int VlinkIdleTime
        {
            get => GetValue<int>(VLINKIDLETIME);
            set => Source[VLINKIDLETIME] = value;
        }
    }
}
