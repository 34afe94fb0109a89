using Newtonsoft.Json;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard
{
    /// <summary>
    /// Error body a personal bridge node answers with: a result code such as "NOT_AN_EXIT_NODE" and
    /// a message.
    /// </summary>
    internal sealed class NodeError
    {
        [JsonProperty("result")]
        public string? Result { get; set; }

        [JsonProperty("error")]
        public string? Error { get; set; }
    }
}
