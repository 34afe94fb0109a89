using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Vpn
{
    /// <summary>
    /// Common parameters for the vpn start requests.
    /// </summary>
    [Serializable]
    [XmlRoot("StartVpnBase")]
    public abstract class StartVpnBaseRequest
    {
        /// <summary>
        /// Gets or sets if API should wait for the connection to be established before returning.
        /// </summary>
        public bool? WaitConnected { get; set; }

        /// <summary>
        /// Gets or sets whether logging from the underline tunnels is turned on.
        /// </summary>
        public bool EnableTunnelLogging { get; set; }

        /// <summary>
        /// Gets or sets hydra fireshield configuration: use <c>CustomFireshieldConfigBuilder</c> class to ease this process.
        /// </summary>
        public string HydraFireshieldConfig { get; set; }

        /// <summary>
        /// Gets or sets if kill switch is enabled.
        /// </summary>
        public bool EnableKillSwitch { get; set; }

        /// <summary>
        /// Gets or sets if access to local networks is blocked.
        /// </summary>
        [Obsolete(@"BlockLocalNetworks is obsolete and will be removed in one of the future releases. Use LocalNetworks instead.")]
        public bool BlockLocalNetworks { get; set; }

        /// <summary>
        /// Gets or sets if access to local networks is allowed, blocked or custom..
        /// This setting requires EnableKillSwitch set to true.
        /// </summary>
        public RuleAction LocalNetworks { get; set; } = RuleAction.Permit;

        /// <summary>
        /// Gets or sets if PreventIPLeak is enabled.
        /// </summary>
        public bool? EnablePreventIPLeak { get; set; }

        /// <summary>
        /// Gets or sets if Route via Provider Server is enabled (Hydra only).
        /// </summary>
        public bool? EnableRouteViaVpn { get; set; }

        /// <summary>
        /// Gets or sets if BroadcastDiscovery (like EnableMeshDiscovery but the policy can be overriden at shared guard level) is enabled (Hydra only).
        /// </summary>
        public RuleAction BroadcastDiscovery { get; set; } = RuleAction.Block;

        /// <summary>
        /// Gets or sets a list of preferred nodes used for OpenVPN 'first hop' logic override of the preffered server.
        /// </summary>
        public List<string> PersonalBridgeNodes { get; set; }

        /// <summary>
        /// Gets or sets the adapter name to use by the SDK.
        /// </summary>
        public string AdapterName { get; set; }
    }

    /// <summary>
    /// Represents a start vpn session request.
    /// </summary>
    [Serializable]
    [XmlRoot("StartVpnSession")]
    public class StartVpnSessionRequest : StartVpnBaseRequest
    {
        /// <summary>
        /// Gets or sets the credentials request.
        /// </summary>
        public GetCredentialsRequest GetCredentialsRequest { get; set; }
    }

    /// <summary>
    /// Represents a start vpn session response.
    /// </summary>
    [Serializable]
    public class StartVpnSessionResponse : ServiceMethodResponse
    {
        /// <summary>
        /// Creates an empty response.
        /// </summary>
        public StartVpnSessionResponse()
        {
        }

        /// <summary>
        /// Creates a response from a method response.
        /// </summary>
        public StartVpnSessionResponse(MethodResponse response) : base(response, Model.Enums.ServiceError.None)
        {
        }

        /// <summary>
        /// Returns Ok response.
        /// </summary>
        public static StartVpnSessionResponse OK
        {
            // Each read returns a new instance, so callers never share one response object, and
            // changing one does not affect another. Only Result is set to Ok. Every other
            // inherited member keeps the value that the parameterless constructor leaves it with.
            // XmlSerializer also needs that public parameterless constructor to rebuild the
            // response when it deserializes. The constructor that takes a MethodResponse always
            // passes ServiceError.None to the base, whatever the wrapped response holds.
            // LocalNetworks starts as Permit and BroadcastDiscovery starts as Block. These
            // initializers run before deserialization fills in values, so a message that omits
            // either element keeps these defaults and does not fall back to the enum's zero value.
            // WaitConnected, EnablePreventIPLeak and EnableRouteViaVpn are nullable, so null can
            // stand for "not given" apart from an explicit false.
            get { return new StartVpnSessionResponse { Result = ResponseResult.Ok }; }
        }
    }
}
