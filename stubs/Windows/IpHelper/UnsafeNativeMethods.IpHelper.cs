// Stand-in for the IP Helper API (iphlpapi.dll): the IP route table (MIB_IPFORWARD_ROW2), the IP
// interface rows with their metrics (MIB_IPINTERFACE_ROW), the interface table (MIB_IF_ROW2) and
// ICMP echo, plus dnsapi's DnsFlushResolverCache. The tables start from this machine's adapters,
// addresses and gateways, as the host's tables would, and are then kept in memory.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal static partial class UnsafeNativeMethods
{
    internal enum NL_ROUTE_PROTOCOL : uint
    {
        OTHER = 1,
        LOCAL = 2,
        NETMGMT = 3,
    }

    internal enum DnsRecordTypes : ushort
    {
        DNS_TYPE_A = 1,
        DNS_TYPE_NS = 2,
        DNS_TYPE_CNAME = 5,
        DNS_TYPE_PTR = 12,
        DNS_TYPE_MX = 15,
        DNS_TYPE_TXT = 16,
        DNS_TYPE_AAAA = 28,
        DNS_TYPE_SRV = 33,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IN_ADDR
    {
        public uint S_addr;

        internal static IN_ADDR Create(IPAddress address) => new() { S_addr = BitConverter.ToUInt32(address.GetAddressBytes(), 0) };

        internal IPAddress ToIPAddress() => new(BitConverter.GetBytes(S_addr));
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct IN6_ADDR
    {
        public fixed byte Bytes[16];

        internal static IN6_ADDR Create(IPAddress address)
        {
            var output = new IN6_ADDR();
            address.GetAddressBytes().CopyTo(new Span<byte>(output.Bytes, 16));
            return output;
        }

        internal IPAddress ToIPAddress()
        {
            fixed (byte* bytes = Bytes)
            {
                return new IPAddress(new ReadOnlySpan<byte>(bytes, 16));
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SOCKADDR_IN
    {
        public ushort sin_family;
        public ushort sin_port;
        public IN_ADDR sin_addr;
        public ulong sin_zero;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SOCKADDR_IN6
    {
        public ushort sin6_family;
        public ushort sin6_port;
        public uint sin6_flowinfo;
        public IN6_ADDR sin6_addr;
        public uint sin6_scope_id;
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct SOCKADDR_INET
    {
        [FieldOffset(0)] public SOCKADDR_IN Ipv4;
        [FieldOffset(0)] public SOCKADDR_IN6 Ipv6;
        [FieldOffset(0)] public ushort si_family;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IP_ADDRESS_PREFIX
    {
        public SOCKADDR_INET Prefix;
        public byte PrefixLength;
    }

    /// <summary>
    /// Holds only five of the native row's fields, which begins with InterfaceLuid and also carries
    /// lifetimes, origin and more, so this layout differs from the row iphlpapi reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MIB_IPFORWARD_ROW2
    {
        public uint InterfaceIndex;
        public IP_ADDRESS_PREFIX DestinationPrefix;
        public SOCKADDR_INET NextHop;
        public uint Metric;
        public NL_ROUTE_PROTOCOL Protocol;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MIB_IPINTERFACE_ROW
    {
        public ushort Family;
        public uint InterfaceIndex;
        public uint Metric;
        public byte DisableDefaultRoutes;
    }

    internal struct MIB_IF_ROW2
    {
        public int InterfaceIndex;
        public Guid InterfaceGuid;
        public NetworkInterfaceType Type;
    }

    internal struct MIB_IFSTACK_ROW
    {
        public int HigherLayerInterfaceIndex;
        public int LowerLayerInterfaceIndex;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IP_OPTION_INFORMATION
    {
        public byte Ttl;
        public byte Tos;
        public byte Flags;
        public byte OptionsSize;
        public IntPtr OptionsData;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ICMP_ECHO_REPLY
    {
        public uint Address;
        public int Status;
        public int RoundTripTime;
        public ushort DataSize;
        public ushort Reserved;
        public IntPtr Data;
        public IP_OPTION_INFORMATION Options;
    }

    private static readonly object NetSync = new();
    private static List<MIB_IPFORWARD_ROW2>? routes;
    private static List<MIB_IPINTERFACE_ROW>? ipInterfaces;
    private static List<MIB_IF_ROW2>? interfaces;
    private static readonly HashSet<IntPtr> IcmpHandles = new();
    private static long nextIcmpHandle;

    internal static void InitializeIpForwardEntry(out MIB_IPFORWARD_ROW2 row)
    {
        row = new MIB_IPFORWARD_ROW2 { Protocol = NL_ROUTE_PROTOCOL.OTHER };
    }

    internal static Win32Error CreateIpForwardEntry2(ref MIB_IPFORWARD_ROW2 row)
    {
        lock (NetSync)
        {
            Load();
            var entry = row;
            if (!ipInterfaces!.Any(p => p.InterfaceIndex == entry.InterfaceIndex && p.Family == entry.DestinationPrefix.Prefix.si_family))
                return Win32Error.ERROR_NOT_FOUND;
            if (routes!.Any(p => SameRoute(p, entry)))
                return Win32Error.ERROR_OBJECT_ALREADY_EXISTS;
            // The route only joins this in-memory list; the host's routing table is left
            // untouched, so traffic does not follow it as it would after the Windows call.
            routes!.Add(entry);
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static Win32Error DeleteIpForwardEntry2(ref MIB_IPFORWARD_ROW2 row)
    {
        lock (NetSync)
        {
            Load();
            var entry = row;
            return routes!.RemoveAll(p => SameRoute(p, entry)) > 0 ? Win32Error.ERROR_SUCCESS : Win32Error.ERROR_NOT_FOUND;
        }
    }

    internal static IEnumerable<MIB_IPFORWARD_ROW2> EnumIpForwardTable(AddressFamily family)
    {
        lock (NetSync)
        {
            Load();
            return routes!.Where(p => p.DestinationPrefix.Prefix.si_family == (ushort)family).ToList();
        }
    }

    internal static void InitializeIpInterfaceEntry(out MIB_IPINTERFACE_ROW row)
    {
        row = default;
    }

    internal static Win32Error GetIpInterfaceEntry(ref MIB_IPINTERFACE_ROW row)
    {
        lock (NetSync)
        {
            Load();
            var key = row;
            var index = ipInterfaces!.FindIndex(p => p.Family == key.Family && p.InterfaceIndex == key.InterfaceIndex);
            if (index < 0)
                return Win32Error.ERROR_NOT_FOUND;
            row = ipInterfaces[index];
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static Win32Error SetIpInterfaceEntry(ref MIB_IPINTERFACE_ROW row)
    {
        lock (NetSync)
        {
            Load();
            var key = row;
            var index = ipInterfaces!.FindIndex(p => p.Family == key.Family && p.InterfaceIndex == key.InterfaceIndex);
            if (index < 0)
                return Win32Error.ERROR_NOT_FOUND;
            var stored = ipInterfaces[index];
            stored.DisableDefaultRoutes = key.DisableDefaultRoutes;
            // A metric of zero leaves the interface metric as it is.
            if (key.Metric != 0)
                stored.Metric = key.Metric;
            ipInterfaces[index] = stored;
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static IEnumerable<MIB_IF_ROW2> EnumIfTable()
    {
        lock (NetSync)
        {
            Load();
            return interfaces!.ToList();
        }
    }

    internal static IEnumerable<MIB_IFSTACK_ROW> EnumIfStackTable()
    {
        // Adapters here are not layered over one another, so the stack table has no rows.
        return Array.Empty<MIB_IFSTACK_ROW>();
    }

    /// <summary>
    /// Handles are a rising counter and creation never fails, unlike IcmpCreateFile, which can
    /// return INVALID_HANDLE_VALUE.
    /// </summary>
    internal static IntPtr IcmpCreateFile()
    {
        lock (NetSync)
        {
            var handle = (IntPtr)(++nextIcmpHandle);
            IcmpHandles.Add(handle);
            return handle;
        }
    }

    internal static bool IcmpCloseHandle(IntPtr handle)
    {
        lock (NetSync)
        {
            return IcmpHandles.Remove(handle);
        }
    }

    /// <summary>
    /// The event and APC arguments are ignored, so the call always waits for the reply, where the
    /// Windows call given an event or APC routine returns at once and delivers the reply later.
    /// </summary>
    internal static uint IcmpSendEcho2Ex(IntPtr icmpHandle, IntPtr @event, IntPtr apcRoutine, IntPtr apcContext, uint sourceAddress, uint destinationAddress, byte[] requestData, short requestSize, ref IP_OPTION_INFORMATION requestOptions, IntPtr replyBuffer, int replySize, int timeout)
    {
        lock (NetSync)
        {
            if (!IcmpHandles.Contains(icmpHandle))
            {
                Marshal.SetLastPInvokeError(Win32Error.ERROR_INVALID_HANDLE);
                return 0;
            }
        }

        // The echo itself goes out through this machine's stack, which picks the source address.
        using var ping = new Ping();
        var data = requestData.Take(requestSize).ToArray();
        var reply = ping.Send(new IPAddress(destinationAddress), timeout, data, new PingOptions(requestOptions.Ttl, (requestOptions.Flags & 2) != 0));
        var headerSize = Marshal.SizeOf<ICMP_ECHO_REPLY>();
        var echoed = reply.Status == IPStatus.Success ? reply.Buffer : Array.Empty<byte>();
        var output = new ICMP_ECHO_REPLY
        {
            Address = reply.Address == null ? 0 : BitConverter.ToUInt32(reply.Address.MapToIPv4().GetAddressBytes(), 0),
            Status = (int)reply.Status,
            RoundTripTime = (int)reply.RoundtripTime,
            DataSize = (ushort)Math.Min(echoed.Length, replySize - headerSize),
            Data = replyBuffer + headerSize,
            Options = requestOptions,
        };
        Marshal.StructureToPtr(output, replyBuffer, false);
        Marshal.Copy(echoed, 0, replyBuffer + headerSize, output.DataSize);
        if (reply.Status != IPStatus.Success)
            Marshal.SetLastPInvokeError((int)reply.Status);
        return reply.Status == IPStatus.Success ? 1u : 0u;
    }

    internal static bool DnsFlushResolverCache()
    {
        // Resolution here goes through the system resolver, which keeps no cache of its own in
        // this process, so there is nothing left to flush.
        return true;
    }

    private static bool SameRoute(MIB_IPFORWARD_ROW2 left, MIB_IPFORWARD_ROW2 right)
    {
        return left.InterfaceIndex == right.InterfaceIndex
               && left.DestinationPrefix.PrefixLength == right.DestinationPrefix.PrefixLength
               && left.DestinationPrefix.Prefix.ToIpAddress().Equals(right.DestinationPrefix.Prefix.ToIpAddress())
               && left.NextHop.ToIpAddress().Equals(right.NextHop.ToIpAddress());
    }

    private static SOCKADDR_INET ToSockAddr(IPAddress address)
    {
        var output = new SOCKADDR_INET();
        output.si_family = (ushort)address.AddressFamily;
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
            output.Ipv6.sin6_addr = IN6_ADDR.Create(address);
        else
            output.Ipv4.sin_addr = IN_ADDR.Create(address);
        return output;
    }

    /// <summary>
    /// Fills the tables from this machine's adapters the first time they are read: one interface
    /// row per adapter, one IP interface row per family, an on-link route per address and a default
    /// route per gateway.
    /// </summary>
    private static void Load()
    {
        // The adapters are read once and the tables then change only through these calls, so later
        // adapter or address changes are not seen, unlike the host's live tables.
        if (routes != null)
            return;

        routes = new List<MIB_IPFORWARD_ROW2>();
        ipInterfaces = new List<MIB_IPINTERFACE_ROW>();
        interfaces = new List<MIB_IF_ROW2>();

        foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            var properties = adapter.GetIPProperties();
            // Interface metrics are fixed at 75 for loopback and 25 otherwise, whereas Windows
            // derives an automatic metric from link speed.
            var metric = adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback ? 75u : 25u;
            var indexes = new Dictionary<AddressFamily, int>();
            if (adapter.Supports(NetworkInterfaceComponent.IPv4) && properties.GetIPv4Properties() is { } v4)
                indexes[AddressFamily.InterNetwork] = v4.Index;
            if (adapter.Supports(NetworkInterfaceComponent.IPv6) && properties.GetIPv6Properties() is { } v6)
                indexes[AddressFamily.InterNetworkV6] = v6.Index;
            if (indexes.Count == 0)
                continue;

            interfaces.Add(new MIB_IF_ROW2
            {
                InterfaceIndex = indexes.Values.First(),
                InterfaceGuid = Guid.TryParse(adapter.Id, out var guid) ? guid : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(adapter.Id))),
                Type = adapter.NetworkInterfaceType,
            });

            foreach (var (family, index) in indexes)
            {
                ipInterfaces.Add(new MIB_IPINTERFACE_ROW { Family = (ushort)family, InterfaceIndex = (uint)index, Metric = metric });
            }

            if (adapter.OperationalStatus != OperationalStatus.Up)
                continue;

            foreach (var address in properties.UnicastAddresses.Where(p => indexes.ContainsKey(p.Address.AddressFamily)))
            {
                var family = address.Address.AddressFamily;
                var unspecified = family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any;
                AddSeedRoute(indexes[family], IPNetworkPrefix.Create(address.Address, (byte)address.PrefixLength).Prefix, (byte)address.PrefixLength, unspecified, 256);
            }

            foreach (var gateway in properties.GatewayAddresses.Where(p => indexes.ContainsKey(p.Address.AddressFamily)))
            {
                var family = gateway.Address.AddressFamily;
                var unspecified = family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any;
                AddSeedRoute(indexes[family], unspecified, 0, gateway.Address, 0);
            }
        }
    }

    private static void AddSeedRoute(int index, IPAddress destination, byte prefixLength, IPAddress nextHop, uint metric)
    {
        InitializeIpForwardEntry(out var row);
        row.InterfaceIndex = (uint)index;
        row.DestinationPrefix.Prefix = ToSockAddr(destination);
        row.DestinationPrefix.PrefixLength = prefixLength;
        row.NextHop = ToSockAddr(nextHop);
        row.Metric = metric;
        row.Protocol = NL_ROUTE_PROTOCOL.LOCAL;
        if (!routes!.Any(p => SameRoute(p, row)))
            routes!.Add(row);
    }
}
