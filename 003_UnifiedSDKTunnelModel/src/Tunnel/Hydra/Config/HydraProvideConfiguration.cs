/*
 * Plain settable holder for backend server, carrier id, config version and config patch strings,
 * marked serializable, with a public parameterless constructor.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [Serializable()]
    public class HydraProvideConfiguration
    {
        public string BackendServer { get; set; }
        public string CarrierId { get; set; }
        public string ConfigVersion { get; set; }
        public string ConfigPatch { get; set; }

        public HydraProvideConfiguration(){}
    }
}
