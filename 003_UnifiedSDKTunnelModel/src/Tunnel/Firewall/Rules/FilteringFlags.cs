namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

/// <summary>
/// Kernel mode filtering flags.
/// </summary>
[Flags]
internal enum FilteringFlags
{
    /// <summary>
    /// Allow the TCP_CONNECT and UDP requests or allow the messages for a TCP or UDP endpoint.
    /// </summary>
    Allow = 0,

    /// <summary>
    /// Do not allow the TCP_CONNECT and UDP requests or block the messages for a TCP or UDP endpoint.
    /// </summary>
    Block = 0x0001, 
    
    /// <summary>
    /// Indicates a rule for further filtering.
    /// </summary>
    Filter = 0x0002,

    /// <summary>
    /// Causes all messages that would normally be allowed on the endpoint to be suspended.
    /// </summary>
    Suspended = 0x0004,

    /// <summary>
    /// Causes all messages that would normally be allowed on the endpoint to be dropped.
    /// </summary>
    Offline = 0x0008,

    /// <summary>
    /// Indicates TCP connect requests to the connect request callback.
    /// </summary>
    IndicateConnectRequests = 0x0010,

    /// <summary>
    /// Disables redirection protection.
    /// </summary>
    DisableRedirectProtection = 0x0020,

    /// <summary>
    /// Pends the connect requests.
    /// </summary>
    PendConnectRequest = 0x0040,

    /// <summary>
    /// Filters the traffic of matching endpoints as IP packets.
    /// </summary>
    FilterAsIPPackets = 0x080,

    /// <summary>
    /// Filters the traffic in read-only mode.
    /// </summary>
    ReadOnly = 0x0100,

    /// <summary>
    /// Enables flow control.
    /// </summary>
    ControlFlow = 0x0200,

    /// <summary>
    /// Redirects the traffic.
    /// </summary>
    Redirect = 0x0400
}
