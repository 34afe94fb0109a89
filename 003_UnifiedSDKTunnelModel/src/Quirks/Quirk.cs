/*
 * Reads an optional JSON file into a Quirk holding a connected server IP and a personal-bridge
 * HTTP status and response; when no file exists at the path, Load returns an empty Quirk whose
 * members are null.
 */
using System.IO;
using UnifiedSDK.Core.Model;
using Newtonsoft.Json;

namespace UnifiedSDK.Tunnel.Model.Quirks
{
    internal sealed class PersonalBridge
    {
        [JsonProperty("http-status")]
        public int HttpStatus { get; set; }

        [JsonProperty("response")]
        public string Response { get; set; }
    }

    internal sealed class Quirk
    {
        [JsonProperty("connected-server-ip")]
        public string ConnectedServerIp { get; set; }

        [JsonProperty("personal-bridge")]
        public PersonalBridge PersonalBridge { get; set; }

        public static Quirk Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Quirk();
            }

            var json = File.ReadAllText(path);
            return JsonHelper.DeserializeObject<Quirk>(json);
        }
    }
}
