using System;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  /// <summary>
  /// Bridges driver callbacks to the TCP, UDP and worker-thread mediators. Every callback swallows
  /// listener exceptions so none escapes into the driver's calling thread.
  /// </summary>
  internal sealed class NetFilterSdkEventHandler : NF_EventHandler
  {
    private readonly NetFilterSdkService netFilterSdkService;
    private readonly IFilteringThreadEventsInternal filteringEventsMediator;
    private readonly ITcpEventsInternal tcpEventsMediator;
    private readonly IUdpEventsInternal udpEventsMediator;

    public NetFilterSdkEventHandler(
      NetFilterSdkService netFilterSdkService,
      IFilteringThreadEventsInternal filteringEventsMediator,
      ITcpEventsInternal tcpEventsMediator,
      IUdpEventsInternal udpEventsMediator) => (this.netFilterSdkService, this.filteringEventsMediator, this.tcpEventsMediator, this.udpEventsMediator) = (netFilterSdkService, filteringEventsMediator, tcpEventsMediator, udpEventsMediator);

    public void threadStart()
    {
      try
      {
        filteringEventsMediator.OnThreadStart();
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void threadEnd()
    {
      try
      {
        filteringEventsMediator.OnThreadEnd();
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    /// <summary>
    /// Listeners may rewrite the remote endpoint or filtering flags. Only fields they explicitly
    /// set are written back through the ref struct before the driver proceeds.
    /// </summary>
    public void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo)
    {
      try
      {
        var data = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
        tcpEventsMediator.OnConnectRequest(data);
        if (data.RemoteEndPointSet)
        {
          pConnInfo.remoteAddress = data.RemoteEndPoint.ToBytes();
        }

        if (data.FilteringFlagsSet)
        {
          pConnInfo.filteringFlag = (uint)data.FilteringFlags;
        }
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo)
    {
      try
      {
        var data = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
        tcpEventsMediator.OnConnected(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void tcpClosed(ulong id, NF_TCP_CONN_INFO pConnInfo)
    {
      try
      {
        var data = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
        tcpEventsMediator.OnClosed(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    /// <summary>
    /// Unless a listener sets Action to something other than Post, the buffer is re-injected. This
    /// also happens when building the parameters or the listener throws, so a failing listener
    /// never silently drops traffic.
    /// </summary>
    public void tcpReceive(ulong id, IntPtr buf, int len)
    {
      NetFilterSdkTcpDataEventParameters? parameters = null;
      try
      {
        parameters = new NetFilterSdkTcpDataEventParameters(id, buf, len);
        tcpEventsMediator.OnReceive(parameters);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
      finally
      {
        // A null parameters object means construction failed, so the data is still passed on
        // unchanged.
        if (parameters == null || parameters.Action == PacketAction.Post)
        {
          netFilterSdkService.TcpPostReceive(id, buf, len);
        }
      }
    }

    /// <summary>
    /// Same rule as receive: posted unless a listener holds the data.
    /// </summary>
    public void tcpSend(ulong id, IntPtr buf, int len)
    {
      NetFilterSdkTcpDataEventParameters? parameters = null;
      try
      {
        parameters = new NetFilterSdkTcpDataEventParameters(id, buf, len);
        tcpEventsMediator.OnSend(parameters);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
      finally
      {
        // Re-injection runs in finally so it also happens after a swallowed exception.
        if (parameters == null || parameters.Action == PacketAction.Post)
        {
          netFilterSdkService.TcpPostSend(id, buf, len);
        }
      }
    }

    public void tcpCanReceive(ulong id)
    {
      try
      {
        var data = new ConnectionIdEventParameters(id);
        tcpEventsMediator.OnCanReceive(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void tcpCanSend(ulong id)
    {
      try
      {
        var data = new ConnectionIdEventParameters(id);
        tcpEventsMediator.OnCanSend(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void udpCreated(ulong id, NF_UDP_CONN_INFO pConnInfo)
    {
      try
      {
        var data = new NetFilterSdkUdpSocketEventParameters(id, pConnInfo);
        udpEventsMediator.OnCreated(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    /// <summary>
    /// Mirrors the TCP connect request: only values the listener marked as set are copied back into
    /// the driver's request.
    /// </summary>
    public void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnReq)
    {
      try
      {
        var data = new NetFilterSdkUdpConnectionEventParameters(id, ref pConnReq);
        udpEventsMediator.OnConnectRequest(data);
        if (data.RemoteEndPointSet)
        {
          pConnReq.remoteAddress = data.RemoteEndPoint.ToBytes();
        }

        if (data.FilteringFlagsSet)
        {
          pConnReq.filteringFlag = (uint)data.FilteringFlags;
        }
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void udpClosed(ulong id, NF_UDP_CONN_INFO pConnInfo)
    {
      try
      {
        var data = new NetFilterSdkUdpSocketEventParameters(id, pConnInfo);
        udpEventsMediator.OnClosed(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    /// <summary>
    /// Only the options pointer is forwarded on re-injection. optionsLen is not used here.
    /// </summary>
    public void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
    {
      NetFilterSdkUdpDataEventParameters? parameters = null;
      try
      {
        parameters = new NetFilterSdkUdpDataEventParameters(id, remoteAddress, buf, len);
        udpEventsMediator.OnReceive(parameters);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
      finally
      {
        // As with TCP, a held datagram is left for the listener to post later. Any other outcome
        // posts it now.
        if (parameters == null || parameters.Action == PacketAction.Post)
        {
          netFilterSdkService.UdpPostReceive(id, remoteAddress, buf, len, options);
        }
      }
    }

    public void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
    {
      NetFilterSdkUdpDataEventParameters? parameters = null;
      try
      {
        parameters = new NetFilterSdkUdpDataEventParameters(id, remoteAddress, buf, len);
        udpEventsMediator.OnSend(parameters);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
      finally
      {
        if (parameters == null || parameters.Action == PacketAction.Post)
        {
          netFilterSdkService.UdpPostSend(id, remoteAddress, buf, len, options);
        }
      }
    }

    public void udpCanReceive(ulong id)
    {
      try
      {
        var data = new ConnectionIdEventParameters(id);
        udpEventsMediator.OnCanReceive(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }

    public void udpCanSend(ulong id)
    {
      try
      {
        var data = new ConnectionIdEventParameters(id);
        udpEventsMediator.OnCanSend(data);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
    }
  }
}
