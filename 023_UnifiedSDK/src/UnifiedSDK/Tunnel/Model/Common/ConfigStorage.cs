/*
 * Keeps remote config entries identified by the pair of backend server and carrier id.
 * GetRemoteConfig returns the first entry matching the pair, or null. SetRemoteConfig drops an
 * existing entry for the same pair before appending, so entries added only through it stay one per
 * pair.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using UnifiedSDK.Tunnel.Model.Common.Config;

namespace UnifiedSDK.Tunnel.Model.Common
{
    [Serializable]
    public class ConfigStorage : FileStorage
    {
        private readonly List<RemoteConfigData> _remoteConfig;

        public ConfigStorage()
        {
            _remoteConfig = new List<RemoteConfigData>();
        }

        public List<RemoteConfigData> RemoteConfig => _remoteConfig;
        
        internal RemoteConfigData GetRemoteConfig(string bes, string cid)
        {
            return RemoteConfig.FirstOrDefault(p => p.BackendServer == bes && p.CarrierId == cid);
        }

        internal void SetRemoteConfig(RemoteConfigData value)
        {
            var item_value = RemoteConfig.FirstOrDefault(p => p.BackendServer == value.BackendServer && p.CarrierId == value.CarrierId);
            if (item_value != null)
            {
                RemoteConfig.Remove(item_value);
            }

            // A replaced entry moves to the end of the list.
            RemoteConfig.Add(value);
        }
    }
}
