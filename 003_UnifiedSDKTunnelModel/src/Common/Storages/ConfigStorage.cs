/*
 * Keeps remote configuration patches keyed by backend server text and carrier id, matched by
 * exact, case-sensitive string equality.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using UnifiedSDK.Tunnel.Model.Common.Config;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    [Serializable]
    [Obsolete("This class is obsolete and will be removed in one of the future releases along with GetRemoteConfig/GetRemoteConfigAsync.")]
    public class ConfigStorage
    {
        [XmlElement(ElementName = "RemoteConfig")]
        public Collection<RemoteConfigData> RemoteConfig { get; private set; } = new Collection<RemoteConfigData>();

        internal RemoteConfigData? FindRemoteConfig(Uri backendServer, string carrierId)
        {
            var address = backendServer.ToString();
            return RemoteConfig.FirstOrDefault(p => p.BackendServer == address && p.CarrierId == carrierId);
        }

        /// <summary>
        /// Upserts on the server and carrier pair. An existing entry gets its patch replaced and
        /// that same instance is returned; otherwise a new entry is appended.
        /// </summary>
        internal RemoteConfigData UpdateConfig(string backendServer, string carrierId, string patchData)
        {
            var remoteConfig = RemoteConfig.FirstOrDefault(p => p.BackendServer == backendServer && p.CarrierId == carrierId);

            if (remoteConfig == null)
            {
                remoteConfig = new RemoteConfigData
                {
                    BackendServer = backendServer,
                    CarrierId = carrierId,
                    RemoteConfigPatch = patchData
                };

                RemoteConfig.Add(remoteConfig);
            }
            else
            {
                remoteConfig.RemoteConfigPatch = patchData;
            }

            return remoteConfig;
        }
    }
}
