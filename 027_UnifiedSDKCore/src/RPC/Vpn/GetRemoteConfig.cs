/*
 * Request and reply of the remote configuration call. The request needs only the access token; the
 * reply holds version strings, download and purchase addresses, patch data and address lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("GetRemoteConfig")]
    public class GetRemoteConfigRequest
    {
        public string AccessToken { get; set; }
    }

    [Serializable]
    public class GetRemoteConfigResponse : BackendResponse
    {
        public GetRemoteConfigResponse()
        {
        }

        public GetRemoteConfigResponse(MethodResponse response) : base(response)
        {
        }

        public string ClientNetworksListHash { get; set; }

        public string CurrentVersion { get; set; }

        public string CurrentVersionDebug { get; set; }

        public bool DisableOptimalLocation { get; set; }

        public string DownloadAddress { get; set; }

        public string DownloadAddressDebug { get; set; }

        public string PatchData { get; set; }

        public string PurchasePageAddress { get; set; }

        /// <summary>
        /// Unlike the lists in GetLocationsResponse, these lists have no initializer, so they are
        /// null when not set.
        /// </summary>
        public List<string> SupportEmails { get; set; }

        public List<string> TorrentIpAddresses { get; set; }

        public List<string> BackendAdresses { get; set; }
    }
}
