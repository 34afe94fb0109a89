/*
 * Serializable holder for a backend server, carrier id and remote config patch string, marked
 * obsolete together with the remote config calls.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Common.Config
{
    [Serializable]
    [Obsolete("This class is obsolete and will be removed in one of the future releases along with GetRemoteConfig/GetRemoteConfigAsync.")]
    public class RemoteConfigData
    {
        public string BackendServer { get; set; }
        public string CarrierId { get; set; }
        public string RemoteConfigPatch { get; set; }
    }
}
