using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.Model.Enums
{
    public enum OperationalError
    {
        None = 0,

        // Generic operational errors

        Config = 180, // fatal
        
        /// <summary>
        /// Codes 180 to 197 are explicit, so they stay stable even if members are reordered.
        /// </summary>
        Broken = 181, // not fatal save CURL - might help to reconnect
        
        Connect = 182, // non-fatal
        
        Internal = 183, // fatal
        
        ServerAuth = 184, // fatal
        
        CannotSend = 185,
        
        TimeSkew = 186, // fatal
        
        ErrorTunDevice = 187, // fatal - wintun issue

        // Additional DCN codes
        DcnSrvSwitch = 190,
        /// <summary>
        /// Code 198 and later are unassigned, and 191 to 197 are fixed values.
        /// </summary>
        DcnBlockedBw = 191,
        DcnBlockedAbuse = 192,
        DcnBlockedMalware = 193,
        DcnBlockedMisc = 194,
        DcnReqByCliapp = 195,
        DcnBlockedAuth = 196,
        DcnSrvFull = 197,

        // Additional compatibility codes

        InvalidState = 4097,
        /// <summary>
        /// Compatibility codes start at 4097 (0x1001), well above the operational range.
        /// </summary>
        AccessDenied = 4098,
        ComException = 4099,
        ComInvalidCastException = 4100,

        // Non-operational errors
        StartVpnFailed = 8192,
        /// <summary>
        /// Implicit values continue from StartVpnFailed = 8192, so this is 8193 and
        /// ReconnectionCredentialsNotCached is 8210; appending here is safe, inserting is not.
        /// </summary>
        DisconnectedBeforeConnected, // BreakerError
        ConnectionTimeout,
        DisconnectedAfterStart,
        StoppedAfterStart,
        TunnelExited, // TUNNEL_EXIT_REASON_2
        PrimaryNetworkInterfaceChanged, // TUNNEL_EXIT_REASON_3
        TrafficLeak, // TUNNEL_EXIT_REASON_4
        TunnelBroken, // TUNNEL_EXIT_REASON_5
        TunnelProcessStartFailed, // TUNNEL_START_FAIL
        InvalidConfiguration,     // NULL
        InvalidTunnelNetworkIndefaceIndex, // TUNNEL_NETWORK_IFACE_NOT_FOUND, TUNNEL_INTERFACE_INDEX_NOT_FOUND
        StopVpnFailed,
        WfpSessionCreationFailed, // WFP_SESSION_CREATION_FAILED
        ConnectionCanceled, //CANNOT_CONNECT_WHILE_CONNECTING
        InvalidFireshieldConfiguration, // INVALID_FIRESHIELD_CONFIG
        NoInternetConnection, // NO_INTERNET_CONNECTION
        PlatformNotSupported, // PLATFORM_NOT_SUPPORTED (libv2 untested)
        ReconnectionCredentialsNotCached,
        InvalidVpnProtocol, // the credentials name a protocol the service cannot start
        /// <summary>
        /// PersonalBridge codes map to the status in each comment; 9000 is used when no mapping
        /// applies.
        /// </summary>
        PersonalBridgeUnknownError = 9000,
        PersonalBridgeBadRequest = 9001, // BAD_REQUEST (400)
        PersonalBridgeForbidden = 9002, // FORBIDDEN (403)
        PersonalBridgeInternalServerError = 9003, // INTERNAL_SERVER_ERROR (500)
        PersonalBridgeNextHopUnavailable = 9004, // NEXT_HOP_UNAVAILABLE (1000)
        PersonalBridgeNotAnExitNode = 9005, // NOT_AN_EXIT_NODE (1001)
        PersonalBridgeTooManyHops = 9006, // TOO_MANY_HOPS (1002)
        PersonalBridgeHopNotAllowed = 9007, // HOP_NOT_ALLOWED (1003)
        PersonalBridgeSessionNotFound = 9008 // SESSION_NOT_FOUND (1004)
    }
}
