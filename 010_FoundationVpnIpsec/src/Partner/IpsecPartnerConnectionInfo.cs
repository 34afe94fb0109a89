/*
 * Gathers the details of one IPsec connection attempt into fixed values that callers read through
 * IVpnConnectionInfo, and keeps the latest traffic counters. The constructor copies protocol,
 * backend mode, IDs, location, domain flags and credentials from the attempt info, and takes the
 * session ID and remote address from the IPsec session. For a partner configuration, the server
 * endpoint and name come from connected-server info fetched once at construction; otherwise they
 * come from the session. Counters follow TrafficChanged events until Dispose detaches the handler.
 */
using System;
using System.Net;
using Foundation.Annotations;
using Foundation.Common.Networking;
using Foundation.Vpn;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;

namespace Foundation.Vpn.Ipsec.Partner
{
  internal class IpsecPartnerConnectionInfo : IVpnConnectionInfo, IDisposable
  {
    #region Fields

    private readonly ITunnelProvider tunnelProvider;
    private ITunnelNotifications tunnelNotifications;
    private VpnConnectionCounters counters;
    /// <summary>
    /// Set only on the partner-configuration path, and read by GetServerEndPoint and
    /// GetServerHostName.
    /// </summary>
    private ProvidedServer server;

    private readonly VpnBackendMode backendMode;
    private readonly Guid configurationId;
    private readonly Guid sessionId;
    private readonly VpnLocation virtualLocation;
    private readonly IPEndPoint endPoint;
    private readonly IPAddress remoteAddress;
    private readonly bool enableBypassDomains;
    private readonly bool enableRouteDomains;
    private readonly NetworkCredential credentials;
    private readonly string serverName;
    private readonly string protocol;
    #endregion

    #region Constructors

    public IpsecPartnerConnectionInfo(
      ITunnelProvider tunnelProvider,
      ITunnelNotifications notifications,
      IVpnConnectionAttemptInfo attemptInfo,
      IPsecSession ipsecSession)
    {
      Check.NotNull(tunnelProvider, nameof(tunnelProvider));
      Check.NotNull(notifications, nameof(notifications));
      Check.NotNull(attemptInfo, nameof(attemptInfo));
      Check.NotNull(ipsecSession, nameof(ipsecSession));

      this.tunnelProvider = tunnelProvider;

      this.tunnelNotifications = notifications;
      protocol = attemptInfo.Protocol;
      backendMode = attemptInfo.Properties.BackendMode;
      configurationId = attemptInfo.Properties.ConnectionAttemptId;
      sessionId = ipsecSession?.SessionId ?? Guid.NewGuid();
      virtualLocation = attemptInfo.Options.VirtualLocation;
      enableBypassDomains = attemptInfo.Options.EnableBypassDomains;
      enableRouteDomains = attemptInfo.Options.EnableRouteDomains;
      credentials = attemptInfo.Credentials;
      remoteAddress = ipsecSession?.Endpoint ?? IPAddress.Any;
      // The server must be assigned before the endpoint and name are derived from it.
      if (attemptInfo is IpsecPartnerConnectionConfiguration)
      {
        // This reads the static SdkProvider.TunnelProvider, not the tunnelProvider passed to the
        // constructor.
        server = SdkProvider.TunnelProvider.GetConnectedServerInfo();
        endPoint = GetServerEndPoint();
        serverName = GetServerHostName();
      }
      else
      {
        endPoint = new IPEndPoint(
          ipsecSession?.Endpoint ?? IPAddress.Any,
          ipsecSession?.Port ?? 500);
        serverName = string.Empty;
      }

      // The handler stays attached until Dispose, so the notifications source holds a reference to
      // this object until then.
      this.tunnelNotifications.TrafficChanged += this.OnTrafficChanged;
    }

    #endregion

    #region IVpnConnectionInfo

    public VpnBackendMode BackendMode => backendMode;

    public string ProtocolVersion => null;

    public Guid SessionId => sessionId;

    public Guid AttemptId => configurationId;

    public VpnLocation VirtualLocation => virtualLocation;

    /// <summary>
    /// If the provider yields no index, the value falls back to Unknown before the cast.
    /// </summary>
    public NetworkInterfaceIndex PrimaryNetworkAdapterId =>
      (NetworkInterfaceIndex)(tunnelProvider?.PrimaryNetworkInterfaceIndex ?? (int)NetworkInterfaceIndex.Unknown);

    public NetworkInterfaceIndex VirtualNetworkAdapterId =>
      (NetworkInterfaceIndex)(tunnelProvider?.TunnelNetworkInterfaceIndex ?? (int)NetworkInterfaceIndex.Unknown);

    public IPEndPoint ServerEndPoint => endPoint;

    public IPAddress RemoteAddress => remoteAddress;

    public bool EnableBypassDomains => enableBypassDomains;

    public bool EnableRouteDomains => enableRouteDomains;

    public NetworkCredential Credentials => credentials;

    public string ServerName => serverName;

    public string Protocol => protocol;

    #endregion

    #region IDisposable

    public void Dispose()
    {
      // Clearing the field after unsubscribing makes a second Dispose call do nothing.
      if (tunnelNotifications != null)
      {
        tunnelNotifications.TrafficChanged -= this.OnTrafficChanged;
        tunnelNotifications = null;
      }
    }
    #endregion

    /// <summary>
    /// Returns the last snapshot taken, which stays at its default until the first TrafficChanged
    /// event.
    /// </summary>
    public VpnConnectionCounters GetStatistics() => this.counters;

    private void OnTrafficChanged(object e, TrafficCountersEventArgs o)
    {
      // Each event stores a new instance, so a result that a caller already holds keeps its
      // values.
      this.counters = new VpnConnectionCounters(o.Rx, o.Tx);
    }

    private IPEndPoint GetServerEndPoint()
    {
      if (server != null)
      {
        IPAddress address = IPAddress.None;
        // IPv4 is tried first. If it is missing or fails to parse, IPv6 is tried next, and if both
        // fail the result is Any:443. For example, an unparsable IPv4 with a valid IPv6 yields the
        // IPv6 address on server.Port.
        if (server.IPv4 != null && IPAddress.TryParse(server.IPv4, out address))
        {
          return new IPEndPoint(address, server.Port);
        }
        else if (server.IPv6 != null && IPAddress.TryParse(server.IPv6, out address))
        {
          return new IPEndPoint(address, server.Port);
        }
      }

      return new IPEndPoint(IPAddress.Any, 443);
    }

    private string GetServerHostName()
    {
      if (server != null)
      {
        return server.Name;
      }

      return string.Empty;
    }
  }
}
