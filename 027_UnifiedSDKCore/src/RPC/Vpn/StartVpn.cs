/*
 * Message types for starting and stopping the VPN and for reading the connection state and the
 * connected server. StartVpnRequest adds an access token and Credentials to the fields of
 * StartVpnBaseRequest. Every reply here derives from MethodResponse, so none of them carries
 * backend Metadata.
 */
using System;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("StartVpn")]
    public class StartVpnRequest : StartVpnBaseRequest
    {
        public string AccessToken { get; set; }

        public Credentials Credentials { get; set; }
    }

    [Serializable]
    public class StartVpnResponse : MethodResponse
    {
        public StartVpnResponse()
        {
        }

        public StartVpnResponse(MethodResponse response) : base(response)
        {
        }

        /// <summary>
        /// This is an expression-bodied property, so each read builds a new StartVpnResponse from
        /// MethodResponse.OK, and changing one instance does not affect the next.
        /// </summary>
        public static StartVpnResponse OK => new StartVpnResponse(MethodResponse.OK);
    }

    [Serializable]
    [XmlRoot("StopVpn")]
    public class StopVpnRequest
    {
        /// <summary>
        /// A plain bool, so an omitted value reads as false.
        /// </summary>
        public bool KeepKillSwitchEnabled { get; set; }
    }

    [Serializable]
    public class StopVpnResponse : MethodResponse
    {
        public StopVpnResponse()
        {
        }

        public StopVpnResponse(MethodResponse response) : base(response)
        {
        }
    }

    [Serializable]
    public class GetConnectionStateResponse : MethodResponse
    {
        public GetConnectionStateResponse()
        {
        }

        public GetConnectionStateResponse(MethodResponse response) : base(response)
        {
        }

        public OperationalState OperationalState { get; set; }
    }

    [Serializable]
    public class GetConnectedServerInfoResponse : MethodResponse
    {
        public GetConnectedServerInfoResponse()
        {
        }

        public GetConnectedServerInfoResponse(MethodResponse response) : base(response)
        {
        }

        public string IPv4 { get; set; }

        public string Country { get; set; }

        public string Name { get; set; }
    }
}
