/*
 * Holds one stored remote config patch together with the backend server and carrier id that
 * ConfigStorage uses as its lookup key.
 */
using System;
using UnifiedSDK.Tunnel.Model.Common.Storages;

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
