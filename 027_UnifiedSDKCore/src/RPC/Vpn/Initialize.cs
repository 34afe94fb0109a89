/*
 * Request and reply of the initialize call. The request carries the backend addresses, the events
 * and message format for the event pipe, and the app, carrier and device identity.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("Initialize")]
    public class InitializeRequest
    {
        public string BaseUri { get; set; }

        public List<string> ReserveUris { get; set; }

        /// <summary>
        /// Events the service sends on the event pipe; null lets the service pick its default.
        /// </summary>
        public ServiceEvents? Events { get; set; }

        /// <summary>
        /// Nullable like Events, so leaving it unset is distinct from choosing any explicit
        /// MessageFormat value.
        /// </summary>
        public MessageFormat? EventMessageFormat { get; set; }

        public string AppVersion { get; set; }

        public string CarrierId { get; set; }

        public string DeviceId { get; set; }

        public bool PrependDeviceIdWithCarrierId { get; set; }

        public bool PreventDeviceIdEncode { get; set; }

        public string DeviceName { get; set; }
    }

    /// <summary>
    /// Derives from MethodResponse, so it carries no backend Metadata.
    /// </summary>
    [Serializable]
    public class InitializeResponse : MethodResponse
    {
        public InitializeResponse()
        {
        }

        public InitializeResponse(MethodResponse response) : base(response)
        {
        }
    }
}
