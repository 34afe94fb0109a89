/*
 * An XML-persisted list of IP addresses kept as strings. BypassRouteManager adds and removes
 * entries here and saves the file after each change.
 */
using System;
using System.Collections.ObjectModel;

namespace UnifiedSDK.Tunnel.Model.Common.BypassDomain
{
    [Serializable]
    public class ByPassDomainsStorage : FileStorage
    {
        private Collection<string> _ipAddresses;

        public ByPassDomainsStorage()
        {
            _ipAddresses = new Collection<string>();
        }

        public Collection<string> IPAddresses
        {
            get => _ipAddresses;
            private set => _ipAddresses = value;
        }
    }
}
