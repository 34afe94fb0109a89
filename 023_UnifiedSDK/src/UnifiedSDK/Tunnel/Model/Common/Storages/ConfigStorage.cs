/*
 * Keeps remote config patches, serialized as RemoteConfig XML elements, one entry per backend
 * server and carrier id pair. UpdateRemoteConfig inserts or overwrites an entry, and
 * GetRemoteConfigData finds it again by the same pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Config;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    [Serializable]
    [Obsolete(
        "This class is obsolete and will be removed in one of the future releases along with GetRemoteConfig/GetRemoteConfigAsync.")]
    public class ConfigStorage
    {
        [XmlElement(ElementName = "RemoteConfig")]
        public Collection<RemoteConfigData> RemoteConfig { get; private set; }

        public ConfigStorage()
        {
            // Starts empty so lookups on a new instance return null and adds succeed.
            RemoteConfig = new Collection<RemoteConfigData>();
        }

        /// <summary>
        /// Returns null when nothing matches; backendServer must not be null, and its ToString text
        /// must equal the stored string exactly.
        /// </summary>
        internal RemoteConfigData GetRemoteConfigData(Uri backendServer, string carrierId)
        {
            var backendServerAddress = backendServer.ToString();
            return RemoteConfig.FirstOrDefault(p =>
                p.BackendServer == backendServerAddress && p.CarrierId == carrierId);
        }

        internal RemoteConfigData UpdateRemoteConfig(string backendServer, string carrierId,
            string remoteConfigPatch)
        {
            var remoteConfigData =
                RemoteConfig.FirstOrDefault(p => p.BackendServer == backendServer && p.CarrierId == carrierId);

            // With no match a new entry is added; on a match the entry is kept and only its patch
            // is replaced.
            if (remoteConfigData == null)
            {
                remoteConfigData = new RemoteConfigData
                {
                    BackendServer = backendServer,
                    CarrierId = carrierId,
                    RemoteConfigPatch = remoteConfigPatch
                };

                RemoteConfig.Add(remoteConfigData);
            }
            else
            {
                remoteConfigData.RemoteConfigPatch = remoteConfigPatch;
            }

            return remoteConfigData;
        }
    }
}
