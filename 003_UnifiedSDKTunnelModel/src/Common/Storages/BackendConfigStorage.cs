/*
 * XML-serializable root that groups the provider config storage and the obsolete remote config
 * storage under fixed element names. Both start as new instances, so a fresh object, or XML
 * lacking either element, still has non-null storages.
 */
using System;
using System.Xml.Serialization;
using UnifiedSDK.Tunnel.Model.Common.Config;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    [Serializable]
    public class BackendConfigStorage
    {
        [XmlElement("ProvideConfigStorage")]
        public ProvideConfigStorage ProvideConfigStorage { get; set; } = new ProvideConfigStorage();

        [Obsolete("This storage is obsolete and will be removed in one of the future releases along with GetRemoteConfig/GetRemoteConfigAsync.")]
        [XmlElement("ConfigStorage")]
        public ConfigStorage ConfigStorage { get; set; } = new ConfigStorage();
    }
}
