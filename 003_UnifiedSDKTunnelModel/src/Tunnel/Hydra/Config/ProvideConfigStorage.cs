using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Backend.UserApi.Model.Provide;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;

/// <summary>
///     Hydra provide configuration storage
/// </summary>
[Serializable]
[XmlRoot("ProvideConfigStorage")]
public class ProvideConfigStorage
{
    /// <summary>
    ///     Configurations for each backend server and carrier id
    /// </summary>
    [XmlElement(ElementName = "HydraProvideConfigurations")]
    public Collection<HydraProvideConfiguration> HydraProvideConfigurations { get; private set; } = new();

    /// <summary>
    ///     Finds provide configuration with specific backend_server and carrier_id
    /// </summary>
    /// <param name="backendServer">The backend server</param>
    /// <param name="carrierId">The carrier Id</param>
    /// <returns>configuration with required parameters, if stored, otherwise null</returns>
    internal HydraProvideConfiguration? FindHydraProvideConfiguration(Uri backendServer, string carrierId)
    {
        // The match compares strings, so the Uri is turned to text first; a stored value written
        // from a differently formatted address will not match.
        return HydraProvideConfigurations.FirstOrDefault(p =>
            p.BackendServer == backendServer.ToString() && p.CarrierId == carrierId);
    }

    /// <summary>
    ///     Updates or adds the hydra provide configuration for the backend server and carrier id
    /// </summary>
    /// <param name="backendServer">The backend server</param>
    /// <param name="carrierId">The carrier Id</param>
    /// <param name="provideHydraConfig">The provide configuration</param>
    /// <returns>new configuration value</returns>
    internal HydraProvideConfiguration? UpdateHydraProvideConfiguration(string backendServer, string carrierId,
        ProvideConfig provideHydraConfig)
    {
        // Lookup uses exact, case-sensitive string equality on both keys, so at most the first of
        // any duplicate pair is found or changed.
        var hconf = HydraProvideConfigurations.FirstOrDefault(p =>
            p.BackendServer == backendServer && p.CarrierId == carrierId);
        // A null config means the server withdrew the patch, so the stored entry is dropped rather
        // than kept stale.
        if (provideHydraConfig == null)
        {
            // When nothing was stored, hconf is null and Collection.Remove simply returns false,
            // so removal of an absent entry is a no-op.
            HydraProvideConfigurations.Remove(hconf);
            return null;
        }

        // A missing entry is created so each backend server and carrier pair holds at most one
        // configuration through this method.
        if (hconf == null)
        {
            hconf = new HydraProvideConfiguration
            {
                BackendServer = backendServer,
                CarrierId = carrierId,
                ConfigPatch = provideHydraConfig.Data,
                ConfigVersion = provideHydraConfig.Version
            };
            HydraProvideConfigurations.Add(hconf);
        }
        else
        {
            // The existing object is updated in place, so callers holding a reference from a
            // previous lookup see the new patch and version.
            hconf.ConfigPatch = provideHydraConfig.Data;
            hconf.ConfigVersion = provideHydraConfig.Version;
        }

        // Returns the same instance that now lives in the collection, not a copy.
        return hconf;
    }
}
