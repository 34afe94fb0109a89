/*
 * A VpnNode that names an explicit location, a proxy location and a proxy-optimal flag.
 * ServerRepresentation returns Location, and VpnNodeConverter picks this type whenever the JSON
 * object has a Location key.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.Model
{
    [Serializable]
    public class VpnCustomLocation : VpnNode
    {
        private string _location;
        private string _proxyLocation;
        private bool _proxyOptimal;

        public string Location
        {
            get => _location;
            set => _location = value;
        }

        public string ProxyLocation
        {
            get => _proxyLocation;
            set => _proxyLocation = value;
        }

        public bool ProxyOptimal
        {
            get => _proxyOptimal;
            set => _proxyOptimal = value;
        }

        public override string ServerRepresentation => Location;
    }
}
