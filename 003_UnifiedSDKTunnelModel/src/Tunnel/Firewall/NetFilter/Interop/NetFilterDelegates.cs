using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

/// <summary>
/// TCP connect request
/// </summary>
/// <param name="id">Filter id</param>
/// <param name="pConnInfo">Connection info.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo);

/// <summary>
/// TCP connection has been closed. 
/// </summary>
/// <param name="id">Filter id</param>
/// <param name="pConnInfo">Connection info.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpClosed(ulong id, ref NF_TCP_CONN_INFO pConnInfo);

/// <summary>
/// TCP connection is connected.
/// </summary>
/// <param name="id">Filter id</param>
/// <param name="pConnInfo">Connection info.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpConnected(ulong id, ref NF_TCP_CONN_INFO pConnInfo);

/// <summary>
/// TCP receive.
/// </summary>
/// <param name="id">The filter id.</param>
/// <param name="buf">The buffer.</param>
/// <param name="len">The buffer len.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpReceive(ulong id, nint buf, int len);

/// <summary>
/// TCP send.
/// </summary>
/// <param name="id">The filter id.</param>
/// <param name="buf">The buffer.</param>
/// <param name="len">The buffer len</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpSend(ulong id, nint buf, int len);

/// <summary>
/// TCP ready to receive more data.
/// </summary>
/// <param name="id">The filter id.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpCanReceive(ulong id);


/// <summary>
/// TCP ready to send next send request.
/// </summary>
/// <param name="id">The filter id</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_tcpCanSend(ulong id);


/// <summary>
/// NotifyUdpConnectRequest datagram callback
/// </summary>
/// <param name="id">The filter id.</param>
/// <param name="pConnReq">The connection request.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpConnectRequest(ulong id,
    ref NF_UDP_CONN_REQUEST pConnReq);


/// <summary>
/// UDP socket has been created
/// </summary>
/// <param name="id">The filter id</param>
/// <param name="pConnInfo">The UDP connection info.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpCreated(ulong id, ref NF_UDP_CONN_INFO pConnInfo);


/// <summary>
/// UDP socket has been closed
/// </summary>
/// <param name="id">The filter id.</param>
/// <param name="pConnInfo">The UDP connection info.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpClosed(ulong id, ref NF_UDP_CONN_INFO pConnInfo);


/// <summary>
/// NotifyUdpReceive datagram callback
/// </summary>
/// <param name="id">The filter id.</param>
/// <param name="remoteAddress">The remote address.</param>
/// <param name="buf">The buffer</param>
/// <param name="len">The len</param>
/// <param name="options">The options.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpReceive(
    ulong id,
    nint remoteAddress,
    nint buf,
    int len,
    nint options);


/// <summary>
/// NotifyUdpSend datagram callback
/// </summary>
/// <param name="id">The filter id.</param>
/// <param name="remoteAddress">The remote address.</param>
/// <param name="buf">The buffer</param>
/// <param name="len">The len</param>
/// <param name="options">The options.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpSend(
    ulong id,
    nint remoteAddress,
    nint buf,
    int len,
    nint options);


/// <summary>
/// NotifyUdpCanReceive datagram callback
/// </summary>
/// <param name="id">The filter id</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpCanReceive(ulong id);


/// <summary>
/// NotifyUdpCanSend datagram callback
/// </summary>
/// <param name="id">The filter id.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_udpCanSend(ulong id);


/// <summary>
/// NotifyIpPacketReceive callback
/// </summary>
/// <param name="buf">The buffer</param>
/// <param name="len">The buffer length</param>
/// <param name="ipOptions">The IP packet options.</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_ipReceive(nint buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);


/// <summary>
/// NotifyIpPacketSend callback
/// </summary>
/// <param name="buf">The buffer.</param>
/// <param name="len">The buffer length</param>
/// <param name="ipOptions">The IP options</param>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_ipSend(nint buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);

/// <summary>
/// Notify Thread Start
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_threadStart();

/// <summary>
/// Notify Thread End
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void cbd_threadEnd();
