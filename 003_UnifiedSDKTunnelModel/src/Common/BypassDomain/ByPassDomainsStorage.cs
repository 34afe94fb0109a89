using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Newtonsoft.Json;


namespace UnifiedSDK.Tunnel.Model.Common.BypassDomain
{
    /// <summary>
    /// Holds routed addresses as strings so they can be saved and reloaded. StaticRouteService adds
    /// and removes the entries.
    /// </summary>
    [Serializable]
    public class ByPassDomainsStorage : FileStorage
    {
        /// <summary>
        /// Gets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public Collection<string> IPAddresses { get; private set; } = new();
    }
}
