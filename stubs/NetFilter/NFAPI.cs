// Stand-in for the NetFilter SDK: nfapi.dll and its kernel driver. Keeps the filtering rules, the
// binding rules, the flow-control limits and the connections the driver sees in memory, and raises
// the NF_EventHandler / NF_IPEventHandler callbacks the driver raises for traffic that a rule
// filters. Traffic enters through TcpConnect/TcpClose and UdpCreate/UdpClose/UdpData, the way
// packets reach the driver.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

internal static class NFAPI
{
	internal sealed class Connection
	{
		internal int Protocol;
		internal uint ProcessId;
		internal byte Direction;
		internal ushort Family;
		internal byte[] LocalAddress = new byte[(int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH];
		internal byte[] RemoteAddress = new byte[(int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH];
		internal uint FilteringFlag;
		internal uint FlowCtlHandle;
		internal readonly List<(bool send, byte[] data, IPEndPoint? remote)> Posted = new();
	}

	private static readonly object sync = new();
	private static NF_EventHandler? eventHandler;
	private static NF_IPEventHandler? ipEventHandler;
	private static NF_RULE_EX[] rules = [];
	private static readonly List<NF_BINDING_RULE> bindingRules = new();
	/// <summary>
	/// Flow-control entries are only stored and attached to connections here, and no traffic is
	/// ever slowed; the NetFilter driver instead holds each connection to the speed limits of its
	/// flow-control entry.
	/// </summary>
	private static readonly Dictionary<uint, NF_FLOWCTL_DATA> flowControls = new();
	private static readonly Dictionary<ulong, Connection> connections = new();
	private static uint lastFlowCtlHandle;

	internal static string? DriverName { get; private set; }
	internal static uint Threads { get; private set; }
	internal static uint Flags { get; private set; }
	internal static IReadOnlyDictionary<uint, NF_FLOWCTL_DATA> FlowControls { get { lock (sync) return new Dictionary<uint, NF_FLOWCTL_DATA>(flowControls); } }

	internal static Connection? GetConnection(ulong id)
	{
		lock (sync) return connections.GetValueOrDefault(id);
	}

	public static void nf_setOptions(uint nThreads, uint flags) => (Threads, Flags) = (nThreads, flags);

	public static NF_STATUS nf_init(string driverName, NF_EventHandler pHandler)
	{
		lock (sync)
		{
			if (eventHandler != null || !NetFilterDriver.IsRunning(driverName))
			{
				return NF_STATUS.NF_STATUS_FAIL;
			}
			(DriverName, eventHandler) = (driverName, pHandler);
		}
		// threadStart is raised once, on the caller's thread. Every later callback runs on
		// whatever thread calls TcpConnect, UdpData and the like, whereas the SDK raises its
		// handler callbacks from its own filtering threads.
		eventHandler.threadStart();
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static void nf_free()
	{
		NF_EventHandler? handler;
		lock (sync)
		{
			handler = eventHandler;
			(eventHandler, ipEventHandler, DriverName, rules) = (null, null, null, []);
			bindingRules.Clear();
			flowControls.Clear();
			connections.Clear();
		}
		handler?.threadEnd();
	}

	public static void nf_setIPEventHandler(NF_IPEventHandler pHandler)
	{
		lock (sync) ipEventHandler = pHandler;
	}

	public static NF_STATUS nf_setRulesEx(NF_RULE_EX[] pRules)
	{
		lock (sync)
		{
			if (eventHandler == null) return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
			rules = pRules.ToArray();
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_deleteRules()
	{
		lock (sync)
		{
			if (eventHandler == null) return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
			rules = [];
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_addBindingRule(NF_BINDING_RULE pRule, int toHead)
	{
		lock (sync)
		{
			if (eventHandler == null) return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
			bindingRules.Insert(toHead != 0 ? 0 : bindingRules.Count, pRule);
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_deleteBindingRules()
	{
		lock (sync)
		{
			if (eventHandler == null) return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
			bindingRules.Clear();
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_addFlowCtl(ref NF_FLOWCTL_DATA pData, ref uint pFcHandle)
	{
		lock (sync)
		{
			if (eventHandler == null) return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
			pFcHandle = ++lastFlowCtlHandle;
			flowControls[pFcHandle] = pData;
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_modifyFlowCtl(uint fcHandle, ref NF_FLOWCTL_DATA pData)
	{
		lock (sync)
		{
			if (!flowControls.ContainsKey(fcHandle)) return NF_STATUS.NF_STATUS_FAIL;
			flowControls[fcHandle] = pData;
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_deleteFlowCtl(uint fcHandle)
	{
		lock (sync)
		{
			if (!flowControls.Remove(fcHandle)) return NF_STATUS.NF_STATUS_FAIL;
			foreach (var connection in connections.Values.Where(c => c.FlowCtlHandle == fcHandle))
			{
				connection.FlowCtlHandle = 0;
			}
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_setTCPFlowCtl(ulong id, uint fcHandle) => SetFlowCtl(id, fcHandle, ProtocolType.Tcp);

	public static NF_STATUS nf_setUDPFlowCtl(ulong id, uint fcHandle) => SetFlowCtl(id, fcHandle, ProtocolType.Udp);

	private static NF_STATUS SetFlowCtl(ulong id, uint fcHandle, ProtocolType protocol)
	{
		lock (sync)
		{
			if (!connections.TryGetValue(id, out var connection) || connection.Protocol != (int)protocol) return NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID;
			if (fcHandle != 0 && !flowControls.ContainsKey(fcHandle)) return NF_STATUS.NF_STATUS_FAIL;
			connection.FlowCtlHandle = fcHandle;
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static string nf_getProcessName(uint processId)
	{
		try
		{
			return Process.GetProcessById((int)processId).MainModule?.FileName ?? string.Empty;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// This reads the same user-mode process path as nf_getProcessName, so a process this one
	/// cannot open gives an empty string; the SDK asks its driver for the name instead.
	/// </summary>
	public static string nf_getProcessNameFromKernel(uint processId) => nf_getProcessName(processId);

	public static NF_STATUS nf_completeTCPConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo)
	{
		lock (sync)
		{
			if (!connections.TryGetValue(id, out var connection)) return NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID;
			(connection.FilteringFlag, connection.RemoteAddress) = (pConnInfo.filteringFlag, pConnInfo.remoteAddress ?? connection.RemoteAddress);
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_completeUDPConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnInfo)
	{
		lock (sync)
		{
			if (!connections.TryGetValue(id, out var connection)) return NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID;
			(connection.FilteringFlag, connection.RemoteAddress) = (pConnInfo.filteringFlag, pConnInfo.remoteAddress ?? connection.RemoteAddress);
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	public static NF_STATUS nf_tcpPostSend(ulong id, nint buf, int len) => Post(id, true, buf, len, 0);

	public static NF_STATUS nf_tcpPostReceive(ulong id, nint buf, int len) => Post(id, false, buf, len, 0);

	public static NF_STATUS nf_udpPostSend(ulong id, nint remoteAddress, nint buf, int len, nint options) => Post(id, true, buf, len, remoteAddress);

	public static NF_STATUS nf_udpPostReceive(ulong id, nint remoteAddress, nint buf, int len, nint options) => Post(id, false, buf, len, remoteAddress);

	public static NF_STATUS nf_ipPostSend(nint buf, int len, ref NF_IP_PACKET_OPTIONS options) => Post(0, true, buf, len, 0);

	public static NF_STATUS nf_ipPostReceive(nint buf, int len, ref NF_IP_PACKET_OPTIONS options) => Post(0, false, buf, len, 0);

	/// <summary>
	/// Posted data only goes into the connection's Posted list and is neither sent on nor
	/// delivered. IP packets go under id 0. In the SDK, a post send passes the buffer on to the
	/// remote end and a post receive hands it to the local process. The UDP and IP options are
	/// ignored here.
	/// </summary>
	private static NF_STATUS Post(ulong id, bool send, nint buf, int len, nint remoteAddress)
	{
		var data = new byte[len];
		Marshal.Copy(buf, data, 0, len);
		var remote = remoteAddress == 0 ? null : FromSockaddr(remoteAddress);
		lock (sync)
		{
			if (eventHandler == null) return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
			if (!connections.TryGetValue(id, out var connection))
			{
				if (id != 0) return NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID;
				connections[0] = connection = new Connection();
			}
			connection.Posted.Add((send, data, remote));
		}
		return NF_STATUS.NF_STATUS_SUCCESS;
	}

	/// <summary>
	/// A TCP connection is opened by the process; returns false when a rule blocks it.
	/// </summary>
	internal static bool TcpConnect(ulong id, uint processId, IPEndPoint local, IPEndPoint remote, NF_DIRECTION direction = NF_DIRECTION.NF_D_OUT)
	{
		var connection = Open(id, ProtocolType.Tcp, processId, direction, local, remote, out var handler);
		var info = new NF_TCP_CONN_INFO
		{
			filteringFlag = connection.FilteringFlag, processId = processId, direction = connection.Direction,
			ip_family = connection.Family, localAddress = connection.LocalAddress, remoteAddress = connection.RemoteAddress,
		};
		if (handler != null && (connection.FilteringFlag & (uint)NF_FILTERING_FLAG.NF_INDICATE_CONNECT_REQUESTS) != 0)
		{
			handler.tcpConnectRequest(id, ref info);
			nf_completeTCPConnectRequest(id, ref info);
		}
		if ((connection.FilteringFlag & (uint)NF_FILTERING_FLAG.NF_BLOCK) != 0)
		{
			lock (sync) connections.Remove(id);
			return false;
		}
		if (handler != null && IsFiltered(connection))
		{
			info.remoteAddress = connection.RemoteAddress;
			handler.tcpConnected(id, info);
		}
		return true;
	}

	internal static void TcpClose(ulong id) => Close(id, (handler, c) => handler.tcpClosed(id, new NF_TCP_CONN_INFO
	{
		filteringFlag = c.FilteringFlag, processId = c.ProcessId, direction = c.Direction,
		ip_family = c.Family, localAddress = c.LocalAddress, remoteAddress = c.RemoteAddress,
	}));

	/// <summary>
	/// A UDP socket is created by the process; returns false when a rule blocks it.
	/// </summary>
	internal static bool UdpCreate(ulong id, uint processId, IPEndPoint local)
	{
		var connection = Open(id, ProtocolType.Udp, processId, NF_DIRECTION.NF_D_BOTH, local, null, out var handler);
		if ((connection.FilteringFlag & (uint)NF_FILTERING_FLAG.NF_BLOCK) != 0)
		{
			lock (sync) connections.Remove(id);
			return false;
		}
		if (handler != null && IsFiltered(connection))
		{
			handler.udpCreated(id, new NF_UDP_CONN_INFO { processId = processId, ip_family = connection.Family, localAddress = connection.LocalAddress });
		}
		return true;
	}

	internal static void UdpClose(ulong id) => Close(id, (handler, c) => handler.udpClosed(id, new NF_UDP_CONN_INFO
	{
		processId = c.ProcessId, ip_family = c.Family, localAddress = c.LocalAddress,
	}));

	/// <summary>
	/// A datagram sent to (send = true) or received from remote on a UDP socket.
	/// </summary>
	internal static void UdpData(ulong id, bool send, IPEndPoint remote, byte[] data)
	{
		var connection = GetConnection(id) ?? throw new KeyNotFoundException($"No UDP socket {id}.");
		var handler = eventHandler;
		var address = Sockaddr(remote);
		// UDP rules are matched again for each datagram, against its remote end.
		var filtered = IsFiltered(connection)
			|| (Match(connection, address, nf_getProcessName(connection.ProcessId).ToLowerInvariant()) & (uint)(NF_FILTERING_FLAG.NF_FILTER | NF_FILTERING_FLAG.NF_CONTROL_FLOW)) != 0;
		WithBuffer(address, remoteAddress => WithBuffer(data, buf =>
		{
			if (handler == null || !filtered)
				Post(id, send, buf, data.Length, remoteAddress);
			else if (send)
				handler.udpSend(id, remoteAddress, buf, data.Length, 0, 0);
			else
				handler.udpReceive(id, remoteAddress, buf, data.Length, 0, 0);
		}));
	}

	private static Connection Open(ulong id, ProtocolType protocol, uint processId, NF_DIRECTION direction, IPEndPoint local, IPEndPoint? remote, out NF_EventHandler? handler)
	{
		var connection = new Connection
		{
			Protocol = (int)protocol, ProcessId = processId, Direction = (byte)direction, Family = (ushort)local.AddressFamily,
			LocalAddress = Sockaddr(local), RemoteAddress = remote == null ? new byte[(int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH] : Sockaddr(remote),
		};
		var processName = nf_getProcessName(processId).ToLowerInvariant();
		lock (sync)
		{
			handler = eventHandler;
			var binding = bindingRules.FirstOrDefault(r => Matches(r.protocol, 0, r.processId, r.processName, r.ip_family, connection, processName)
				&& Matches(r.localIpAddress, r.localIpAddressMask, connection.LocalAddress) && (r.localPort == 0 || r.localPort == BitConverter.ToUInt16(connection.LocalAddress, 2)));
			if (binding.newLocalIpAddress != null && binding.newLocalIpAddress.Any(b => b != 0))
				Array.Copy(binding.newLocalIpAddress, 0, connection.LocalAddress, connection.Family == (ushort)AddressFamily.InterNetwork ? 4 : 8, connection.Family == (ushort)AddressFamily.InterNetwork ? 4 : 16);
			if (binding.newLocalPort != 0)
				BitConverter.TryWriteBytes(connection.LocalAddress.AsSpan(2), binding.newLocalPort);
			connection.FilteringFlag = Match(connection, connection.RemoteAddress, processName);
			connections[id] = connection;
		}
		return connection;
	}

	private static uint Match(Connection connection, byte[] remoteAddress, string processName)
	{
		lock (sync)
		{
			var rule = rules.Where(r => Matches(r.protocol, r.direction, r.processId, r.processName, r.ip_family, connection, processName)
				&& Matches(r.localIpAddress, r.localIpAddressMask, connection.LocalAddress) && Matches(r.remoteIpAddress, r.remoteIpAddressMask, remoteAddress)
				&& Matches(r.localPort, r.localPortRange, connection.LocalAddress) && Matches(r.remotePort, r.remotePortRange, remoteAddress))
				.Select(r => (NF_RULE_EX?)r).FirstOrDefault();
			return rule?.filteringFlag ?? (uint)NF_FILTERING_FLAG.NF_ALLOW;
		}
	}

	private static void Close(ulong id, Action<NF_EventHandler, Connection> raise)
	{
		Connection? connection;
		NF_EventHandler? handler;
		lock (sync)
		{
			connections.Remove(id, out connection);
			handler = eventHandler;
		}
		if (connection != null && handler != null && IsFiltered(connection))
		{
			raise(handler, connection);
		}
	}

	private static bool IsFiltered(Connection connection) =>
		(connection.FilteringFlag & (uint)(NF_FILTERING_FLAG.NF_FILTER | NF_FILTERING_FLAG.NF_CONTROL_FLOW)) != 0;

	private static bool Matches(int protocol, byte direction, uint processId, string? processName, ushort family, Connection connection, string connectionProcessName) =>
		(protocol == 0 || protocol == connection.Protocol)
		&& (direction == 0 || (direction & connection.Direction) != 0)
		&& (processId == 0 || processId == connection.ProcessId)
		&& (string.IsNullOrEmpty(processName) || connectionProcessName.EndsWith(processName.ToLowerInvariant(), StringComparison.Ordinal))
		&& (family == 0 || family == connection.Family);

	private static bool Matches(byte[]? ruleAddress, byte[]? ruleMask, byte[] sockaddr)
	{
		if (ruleAddress == null || ruleMask == null || ruleMask.All(b => b == 0))
			return true;
		var offset = BitConverter.ToUInt16(sockaddr, 0) == (ushort)AddressFamily.InterNetwork ? 4 : 8;
		var length = offset == 4 ? 4 : 16;
		for (var i = 0; i < length && i < ruleAddress.Length && i < ruleMask.Length; i++)
		{
			if ((sockaddr[offset + i] & ruleMask[i]) != (ruleAddress[i] & ruleMask[i]))
				return false;
		}
		return true;
	}

	private static bool Matches(ushort port, NF_PORT_RANGE range, byte[] sockaddr)
	{
		var networkOrderPort = BitConverter.ToUInt16(sockaddr, 2);
		var hostOrderPort = (ushort)IPAddress.NetworkToHostOrder((short)networkOrderPort);
		return (port == 0 || port == networkOrderPort) && (range.valueHigh == 0 || (hostOrderPort >= range.valueLow && hostOrderPort <= range.valueHigh));
	}

	/// <summary>
	/// The driver's 28-byte sockaddr: family, port in network order, then the IPv4 address at 4 or
	/// the IPv6 address at 8.
	/// </summary>
	internal static byte[] Sockaddr(IPEndPoint endPoint)
	{
		var bytes = new byte[(int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH];
		BitConverter.TryWriteBytes(bytes.AsSpan(0), (ushort)endPoint.AddressFamily);
		BitConverter.TryWriteBytes(bytes.AsSpan(2), (ushort)IPAddress.HostToNetworkOrder((short)endPoint.Port));
		endPoint.Address.GetAddressBytes().CopyTo(bytes, endPoint.AddressFamily == AddressFamily.InterNetwork ? 4 : 8);
		return bytes;
	}

	private static IPEndPoint FromSockaddr(nint sockaddr)
	{
		var bytes = new byte[(int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH];
		Marshal.Copy(sockaddr, bytes, 0, bytes.Length);
		var v4 = BitConverter.ToUInt16(bytes, 0) == (ushort)AddressFamily.InterNetwork;
		var port = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, 2));
		return new IPEndPoint(new IPAddress(bytes.AsSpan(v4 ? 4 : 8, v4 ? 4 : 16)), port);
	}

	private static void WithBuffer(byte[] data, Action<nint> action)
	{
		var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
		try
		{
			action(handle.AddrOfPinnedObject());
		}
		finally
		{
			handle.Free();
		}
	}
}
