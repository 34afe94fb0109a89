/*
 * Data contract pairing a category with a file path, written as "category" and "file".
 */
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class FileRule
    {
        [DataMember(Name = "category")]
        internal string? Category { get; set; }

        [DataMember(Name = "file")]
        internal string? FilePath { get; set; }
    }
}
