/*
 * Data contract carrying an alert page's domain and path, written under the keys "domain" and
 * "path".
 */
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class AlertPage
    {
        [DataMember(Name = "domain")]
        internal string? Domain { get; set; }

        [DataMember(Name = "path")]
        internal string? Path { get; set; }
    }
}
