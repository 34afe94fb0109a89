/*
 * Data contract read by the remote-config call. Each member is a string, bool or string list
 * filled from the JSON key in its DataMember, and only this assembly can set them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// Per-carrier client settings; PatchData is the configuration patch the SDK stores, and
    /// BackendAddresses the reserve addresses the client may rotate to.
    /// </summary>
    [DataContract]
    public class RemoteConfigResponse : BaseBackendResponse
    {
        [DataMember(Name = "client_networks_list_hash")]
        public string ClientNetworksListHash { get; internal set; }

        /// <summary>
        /// Release and debug values come as separate members, CurrentVersion and
        /// CurrentVersionDebug, and likewise for the download address; nothing here chooses between
        /// them.
        /// </summary>
        [DataMember(Name = "current_version")]
        public string CurrentVersion { get; internal set; }

        [DataMember(Name = "current_version_debug")]
        public string CurrentVersionDebug { get; internal set; }

        [DataMember(Name = "disable_optimal_location")]
        public bool DisableOptimalLocation { get; internal set; }

        [DataMember(Name = "download_address")]
        public string DownloadAddress { get; internal set; }

        [DataMember(Name = "download_address_debug")]
        public string DownloadAddressDebug { get; internal set; }

        [DataMember(Name = "patch_data")]
        public string PatchData { get; internal set; }

        [DataMember(Name = "purchase_page_address")]
        public string PurchasePageAddress { get; internal set; }

        /// <summary>
        /// These three lists have no initializer, so unlike the lists of LocationsResponse they
        /// stay null when nothing sets them; check for null before enumerating.
        /// </summary>
        [DataMember(Name = "support_emails")]
        public List<string> SupportEmails { get; internal set; }

        [DataMember(Name = "torrent_ip_addresses")]
        public List<string> TorrentIpAddresses { get; internal set; }

        [DataMember(Name = "backend_addresses")]
        public List<string> BackendAddresses { get; internal set; }
    }
}
