/*
 * Enumerates the operating system's network adapters and answers questions about them: which
 * adapter owns an address or index, which are up or tunnels, and what traffic counters and DNS
 * servers they report. Most members go through GetAllNetworkInterfaces, which turns a
 * NetworkInformationException into an empty array. The Safe variants instead hold a shared
 * one-slot semaphore around the call and let exceptions through. Interface and DNS selection ask
 * RoutingTable which interface routes toward the fixed IPv4 address in GoogleDns, then the IPv6
 * one in GoogleDnsV6. An optional static logger, set through RegisterLogger, traces the DNS
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    internal static class NetworkInterfaceCatalog
    {
        // Google's main IPv4 DNS server address
        private static readonly IPAddress GoogleDns = new(new byte[]
        {
            8, 8, 8, 8
        });

        // Google's main IPv6 DNS server address
        private static readonly IPAddress GoogleDnsV6 = new(new byte[]
        {
            0x20, 0x01, 0x48, 0x60,
            0x48, 0x60, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x88, 0x88
        });

        // `NetworkInterface.GetAllNetworkInterfaces()` may hang or fail with timeouts while the NCSI probe is going on,
        // so the safe calls are limited to one at a time
        // https://docs.microsoft.com/en-us/windows-hardware/drivers/network/getadaptersaddresses-hang-or-crash---when-ncsi-probe-is-going-on
        private static readonly SemaphoreSlim Semaphore = new(1, 1);

        /// <summary>
        /// Null until RegisterLogger succeeds. All logging goes through ?., so calls made before
        /// registration are skipped.
        /// </summary>
        private static ILogger? logger;

        public static void RegisterLogger(ILoggerFactory factory)
        {
            // ??= keeps the first logger created, and later calls with another factory change
            // nothing. A null factory leaves the field null, so a later call can still set it.
            logger ??= factory?.CreateLogger(typeof(NetworkInterfaceCatalog).FullName ?? "NetworkInterfaceCatalog");
        }

        public static NetworkInterface[] GetAllNetworkInterfaces()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                // fallthrough
            }

            // Callers therefore see a failed enumeration as no adapters rather than as an error.
            return Array.Empty<NetworkInterface>();
        }

        public static NetworkInterface[] SafeGetAllNetworkInterfaces()
        {
            // Only callers of the Safe methods wait on each other; GetAllNetworkInterfaces does
            // not take the semaphore. The release sits in finally, so an exception from the
            // enumeration cannot leave the slot held and block every later caller.
            Semaphore.Wait();
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public static async Task<NetworkInterface[]> SafeGetAllNetworkInterfacesAsync()
        {
            // Waits for the slot without blocking a thread and without resuming on the captured
            // context; the enumeration itself still runs synchronously once the slot is held.
            await Semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public static bool IsNetworkInterfaceReady(string adapterName)
        {
            try
            {
                // Matches by adapter name ignoring case. An adapter counts as ready as soon as it
                // is listed, whatever its OperationalStatus.
                return GetAllNetworkInterfaces().Any(x => x.Name.Equals(adapterName, StringComparison.OrdinalIgnoreCase));
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }

        public static IEnumerable<UnicastIPAddressInformation> GetAllEnabledInterfaceIpAddresses()
        {
            // The adapter list is fetched when this method is called. Filtering and reading each
            // adapter's unicast addresses wait until the result is enumerated and repeat on every
            // enumeration.
            return
                GetAllNetworkInterfaces()
                    .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses);
        }

        internal static bool TryGetNetworkInterface(NetworkInterfaceIndex index, out NetworkInterface networkInterface)
        {
            // https://docs.microsoft.com/en-us/windows-hardware/drivers/network/getadaptersaddresses-hang-or-crash---when-ncsi-probe-is-going-on
            networkInterface = GetAllNetworkInterfaces().FirstOrDefault(i => i.Match(index));
            return networkInterface != null;
        }

        internal static bool HasActiveTunnelConnections()
        {
            // True if at least one adapter is both up and a tunnel according to the IsUp and
            // IsTunnel extensions.
            return GetAllNetworkInterfaces()
                .Any(i => i.IsUp() && i.IsTunnel());
        }

        /// <summary>
        /// Extended method for user-purpose
        /// </summary>
        /// <param name="match">set of custom network adapters</param>
        /// <returns>network interface</returns>
        internal static IEnumerable<NetworkInterface> GetAllNetworkInterfaces(Predicate<NetworkInterface> match)
        {
            // https://docs.microsoft.com/en-us/windows-hardware/drivers/network/getadaptersaddresses-hang-or-crash---when-ncsi-probe-is-going-on
            return GetAllNetworkInterfaces().Where(i => match(i));
        }

        internal static bool TryGetNetworkInterface(IPAddress ip, out NetworkInterfaceIndex index)
        {
            index = NetworkInterfaceIndex.Unknown;

            // Takes the first adapter with a unicast address equal to ip. index stays Unknown when
            // no adapter owns the address or TryGetIndex fails.
            var networkInterface = GetAllNetworkInterfaces()
                .FirstOrDefault(p => p.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ip)));

            return networkInterface != null && networkInterface.TryGetIndex(out index);
        }

        // NI.IPv4Statistics reportedly don't work on Windows XP. NetworkInterface.GetIPStatistics() / NetworkInterface.GetIPStatisticsAsync() report incorrect values.
        // https://stackoverflow.com/questions/18146709/incorrect-packet-statistics-reported-by-networkinterface-class-c-sharp
        internal static (long bytesReceived, long bytesSent) GetTrafficStatistic(int networkInterfaceId)
        {
            // The int id is converted to NetworkInterfaceIndex so the comparison uses its value
            // equality; adapters whose index cannot be read are skipped.
            var networkInterface = GetAllNetworkInterfaces().FirstOrDefault(i =>
                i.TryGetIndex(out var index) && index == (NetworkInterfaceIndex)networkInterfaceId);

            if (networkInterface is null)
            {
                // An id that matches no adapter reports zero traffic instead of failing.
                return (0, 0);
            }

            var ipInterfaceStatistics = networkInterface.GetIPStatistics();
            return (ipInterfaceStatistics.BytesReceived, ipInterfaceStatistics.BytesSent);
        }

        /// <summary>
        /// Check if any address/interface is IPv6.
        /// This function could return false negative result in case of race condition with enabling of IPv6,
        /// but there seems no better option since Windows API stopped providing IPv6 state.
        /// </summary>
        /// <returns>true if IPv6 is enabled</returns>
        internal static bool IsIPv6Enabled()
        {
            // When the OS reports IPv6 support, this returns true without looking at adapters.
            // Otherwise it returns true only if some adapter already has an IPv6 unicast address.
            if (!Socket.OSSupportsIPv6)
            {
                // Keep non-IPv6 check to avoid VPN-6915
                return GetAllNetworkInterfaces().Any(p =>
                    p.GetIPProperties().UnicastAddresses.Any(a =>
                        a.Address.AddressFamily == AddressFamily.InterNetworkV6));
            }

            return true;
        }

        /// <summary>
        /// Find DNS servers address for current system.
        /// </summary>
        /// <returns>List of DNS servers addresses</returns>
        internal static List<IPAddress> GetSystemDnsServers()
        {
            var systemDnsServerAddresses = new List<IPAddress>();
            logger?.LogDebug("[GetSystemDnsServers] start");

            // Route lookups are not wrapped here, so an exception from RoutingTable reaches the
            // caller, unlike in the Try methods below.
            var index = RoutingTable.GetBestInterfaceForAddress(GoogleDns);
            logger?.LogDebug($"[GetSystemDnsServers] found best interface index for {GoogleDns}: {index}");

            // DNS servers come from the adapter that would carry traffic to GoogleDns. If no
            // adapter has that index, IPv4 contributes nothing.
            if (TryGetNetworkInterface(index, out var networkInterface) && networkInterface != null)
            {
                logger?.LogDebug($"[GetSystemDnsServers] found best interface for {GoogleDns}: {networkInterface.Name}");

                var networkInterfaceDnsAddresses = networkInterface.GetDnsAddresses();
                logger?.LogDebug(
                    $"[GetSystemDnsServers] found best DNS servers for {GoogleDns}: {String.Join(", ", networkInterfaceDnsAddresses)}");

                systemDnsServerAddresses.AddRange([.. networkInterfaceDnsAddresses]);
            }

            // only add IPv6 addresses if enabled
            if (IsIPv6Enabled())
            {
                // Same lookup for the IPv6 target; its servers are appended after the IPv4 ones
                // and skipped entirely when IsIPv6Enabled is false.
                index = RoutingTable.GetBestInterfaceForAddress(GoogleDnsV6);
                logger?.LogDebug($"[GetSystemDnsServers] found best interface index for {GoogleDnsV6}: {index}");

                if (TryGetNetworkInterface(index, out networkInterface) && networkInterface != null)
                {
                    logger?.LogDebug(
                        $"[GetSystemDnsServers] found best interface for {GoogleDnsV6}: {networkInterface.Name}");

                    var networkInterfaceDnsAddresses = networkInterface.GetDnsAddresses();
                    logger?.LogDebug(
                        $"[GetSystemDnsServers] found best DNS servers for {GoogleDnsV6}: {String.Join(", ", networkInterfaceDnsAddresses)}");

                    systemDnsServerAddresses.AddRange([.. networkInterfaceDnsAddresses]);
                }
            }

            // Prefer IPv4 DNS server addresses
            var prioritizedDnsServerAddresses = systemDnsServerAddresses
                .Distinct()
                .OrderBy(ip => ip.AddressFamily != AddressFamily.InterNetwork ? 1 : 0)
                .ToList();

            return prioritizedDnsServerAddresses;
        }

        /// <summary>
        /// Get primary network interface index.
        /// </summary>
        /// <param name="tunnelInterface">Tunnel interface index</param>
        /// <param name="networkInterfaceIndex">Primary network interface index</param>
        /// <returns>Primary network interface index</returns>
        internal static bool TryGetPrimaryNetworkInterfaceIndex(NetworkInterfaceIndex tunnelInterface, out NetworkInterfaceIndex networkInterfaceIndex)
        {
            try
            {
                // tunnelInterface is passed through to RoutingTable for the IPv4 target, and a
                // NetworkInformationException counts as no answer.
                networkInterfaceIndex = RoutingTable.GetPrimaryInterfaceForAddress(GoogleDns, tunnelInterface);
            }
            catch (NetworkInformationException)
            {
                networkInterfaceIndex = NetworkInterfaceIndex.Unknown;
            }

            // The IPv6 target is tried only when IPv4 gave Unknown, so a known IPv4 result is
            // always the one reported.
            if (networkInterfaceIndex == NetworkInterfaceIndex.Unknown)
            {
                try
                {
                    networkInterfaceIndex = RoutingTable.GetPrimaryInterfaceForAddress(GoogleDnsV6, tunnelInterface);
                }
                catch (NetworkInformationException)
                {
                    networkInterfaceIndex = NetworkInterfaceIndex.Unknown;
                }
            }

            // False means neither family produced an index, and networkInterfaceIndex is then
            // Unknown.
            return networkInterfaceIndex != NetworkInterfaceIndex.Unknown;
        }

        internal static bool TryGetBestNetworkInterfaceIndex(out NetworkInterfaceIndex networkInterfaceIndex)
        {
            try
            {
                // Same IPv4-then-IPv6 fallback as TryGetPrimaryNetworkInterfaceIndex, but it uses
                // GetBestInterfaceForAddress and takes no tunnel index.
                networkInterfaceIndex = RoutingTable.GetBestInterfaceForAddress(GoogleDns);
            }
            catch (NetworkInformationException)
            {
                networkInterfaceIndex = NetworkInterfaceIndex.Unknown;
            }

            if (networkInterfaceIndex == NetworkInterfaceIndex.Unknown)
            {
                try
                {
                    networkInterfaceIndex = RoutingTable.GetBestInterfaceForAddress(GoogleDnsV6);
                }
                catch (NetworkInformationException)
                {
                    networkInterfaceIndex = NetworkInterfaceIndex.Unknown;
                }
            }

            return networkInterfaceIndex != NetworkInterfaceIndex.Unknown;
        }
    }
}
