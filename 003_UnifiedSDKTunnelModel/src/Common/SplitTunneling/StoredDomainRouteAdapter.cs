/*
 * Serializable entry that lists, as strings, the route addresses added through one adapter index.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling
{
    [Serializable]
    public class StoredDomainRouteAdapter
    {
        public int AdapterIndex { get; set; }

        public Collection<string> IPAddresses { get; private set; } = [];
    }
}
