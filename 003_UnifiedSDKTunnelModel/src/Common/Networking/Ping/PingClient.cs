/*
 * Measures whether a host is reachable, and how fast, either by ICMP echo or by a TCP connect,
 * optionally through one network interface chosen by index. The Uri overloads resolve the host
 * through the IDnsResolver, the HostEntry overloads try each resolved address in turn until one
 * succeeds, and the IPAddress overloads make the single attempt. ICMP goes through System.Net's
 * Ping unless an interface index is set and the address is IPv4; then it calls IcmpSendEcho2Ex
 * with the interface's first address as source. TCP binds the local socket to that address
 * instead. The ICMP handle is opened on the first interface-bound ping and released by Dispose or
 * the finalizer.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;

using Backend.UserApi.Model.Network;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Ping;

internal sealed class PingClient : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PingClient"/> class using the default network interface.
    /// </summary>
    internal PingClient(IDnsResolver dnsResolver)
        : this(0, dnsResolver)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PingClient"/> class using the specified network interface index.
    /// </summary>
    internal PingClient(NetworkInterfaceIndex index, IDnsResolver dnsResolver)
        : this(index.Index, dnsResolver)
    {
    }

    /// <summary>
    /// Gets or sets the timeout, in milliseconds, for ping requests.
    /// </summary>
    internal int PingTimeout { get; set; } = 1000;

    /// <summary>
    /// Milliseconds TcpPing waits for a connect to complete; when the wait expires, the reply is
    /// TimedOut rather than an exception.
    /// </summary>
    internal int TcpConnectionTimeout { get; set; } = 1000;

    /// <summary>
    /// Index 0 means no interface binding, so pings and TCP connects follow the system's default
    /// routing. Negative indexes are rejected here, while a positive index that matches no
    /// interface fails only later, in GetAdapterFirstAddress.
    /// </summary>
    internal PingClient(int index, IDnsResolver dnsResolver)
    {
        if (index < 0)
            throw new UnknownNetworkInterfaceException($"Unknown network interface index {index}", index);
        this.adapterIndex = index;
        this.dnsResolver = dnsResolver;
    }

    /// <summary>
    /// Releases the ICMP handle when the client is dropped without Dispose; Dispose suppresses this
    /// finalizer.
    /// </summary>
    ~PingClient()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// The nullable field records whether a handle has been opened, so IcmpCreateFile runs once and
    /// later reads reuse the same handle.
    /// </summary>
    private IntPtr IcmpHandle
    {
        get
        {
            IntPtr value = this.icmpHandle.GetValueOrDefault();
            if (!this.icmpHandle.HasValue)
            {
                value = UnsafeNativeMethods.IcmpCreateFile();
                this.icmpHandle = (IntPtr?)value;
                return value;
            }
            return value;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Uses only the resolver's answer for Resolve(host, false), unlike TcpPing, which falls back
    /// to a second resolution. A non-success reply is returned as is; an exception is raised only
    /// when no address produced a reply. The returned time covers the whole call, including
    /// resolution, not the ICMP round trip alone.
    /// </summary>
    internal PingReply Ping(Uri destination, ILogger logger)
    {
        var sw = Stopwatch.StartNew();
        Exception? lastException = null;
        PingReply? result = null;
        var host = destination.Host;
        try
        {
            var cachedAddresses = this.dnsResolver.Resolve(host, false);
            result = this.Ping(cachedAddresses, logger, ref lastException);
        }
        catch (Exception ex)
        {
            // A resolver failure leaves lastException null, so the caller sees the
            // InvalidOperationException below rather than this exception.
            logger?.LogDebug(ex, "Failed to get cached resolved addresses for domain '" + host + "'");
        }

        if (result == null)
            if (lastException != null)
            {
                // Rethrows the last per-address failure with its original stack trace.
                ExceptionDispatchInfo.Capture(lastException).Throw();
                // Won't be here
                throw lastException;
            }
            else
                throw new InvalidOperationException("No resolved addresses for domain '" + host + "'");

        sw.Stop();
        return new PingReply(result.Status, result.IpAddress, sw.Elapsed);
    }

    /// <summary>
    /// Tries addresses in list order and stops at the first Success; otherwise it returns the last
    /// reply obtained. If address A times out and address B throws, A's TimedOut reply comes back
    /// and lastException holds B's error. Returns null when the list is empty or every attempt
    /// threw.
    /// </summary>
    internal PingReply Ping(HostEntry addresses, ILogger logger, ref Exception? lastException)
    {
        PingReply? pingReply = null;

        foreach (var address in addresses.AllResolvedAddressList)
        {
            try
            {
                pingReply = this.Ping(address);
                logger?.LogDebug($"Ping to address '{address}' finished with status '{pingReply.Status}'");
                if (pingReply.Status == IPStatus.Success)
                    break;
            }
            catch (Exception ex)
            {
                logger?.LogDebug(ex, $"Ping to address '{address}' failed");
                lastException = ex;
            }
        }

        return pingReply;
    }

    internal PingReply Ping(IPAddress destination)
    {
        switch (destination.AddressFamily)
        {
            case AddressFamily.InterNetwork:
            case AddressFamily.InterNetworkV6:
                if (destination.IsAny())
                    throw new ArgumentException("Anycast address is not supported.", nameof(destination));

                // IPv6 always takes the default path because PingWithInterface packs addresses
                // into 32-bit values, which only IPv4 fits.
                return this.adapterIndex == 0 || destination.AddressFamily == AddressFamily.InterNetworkV6
                    ? this.DefaultPing(destination)
                    : this.PingWithInterface(destination);

            default:
                throw new ArgumentException("Only InterNetwork and InterNetworkV6 address families are supported.", nameof(destination));
        }
    }

    /// <summary>
    /// Runs up to two passes. The first uses Resolve(host, false); if that gives no reply or a
    /// non-success one, a second pass uses Resolve(host, true). The second pass's result replaces
    /// the first even when it is null, while a throw from the second resolution keeps the first
    /// result. lastException is shared by ref, so an error from the first pass can still be
    /// rethrown after the second.
    /// </summary>
    internal PingReply TcpPing(Uri destination, ILogger logger)
    {
        var sw = Stopwatch.StartNew();
        Exception? lastException = null;
        PingReply? result = null;
        var host = destination.Host;
        var port = destination.GetPort();
        try
        {
            var cachedAddresses = this.dnsResolver.Resolve(host, false);
            result = this.TcpPing(cachedAddresses, port, logger, ref lastException);

        }
        catch (Exception ex)
        {
            logger?.LogDebug(ex, "Failed to get cached resolved addresses for domain '" + host + "'");
        }
        if (result == null || result.Status != IPStatus.Success)
        {
            try
            {
                var nocacheAddresses = this.dnsResolver.Resolve(host, true);
                result = this.TcpPing(nocacheAddresses, port, logger, ref lastException);

            }
            catch (Exception ex)
            {
                logger?.LogDebug(ex, "Failed to get nocache resolved addresses for domain '" + host + "'");
            }
        }
        // If no pass produced a reply, the most recent per-address exception from either pass is
        // rethrown; if there is none, the host is treated as having no addresses.
        if (result == null)
            if (lastException != null)
            {
                ExceptionDispatchInfo.Capture(lastException).Throw();
                // Won't be here
                throw lastException;
            }
            else
                throw new InvalidOperationException("No resolved addresses for domain '" + destination.Host + "'");
        sw.Stop();
        return new PingReply(result.Status, result.IpAddress, sw.Elapsed);
    }

    internal PingReply TcpPing(HostEntry addresses, int port, ILogger logger, ref Exception? lastException)
    {
        PingReply? pingReply = null;

        foreach (var address in addresses.AllResolvedAddressList)
        {
            try
            {
                pingReply = this.TcpPing(address, port);
                logger?.LogDebug($"TcpPing to address '{address}:{port}' finished with status '{pingReply.Status}'");
                if (pingReply.Status == IPStatus.Success)
                    break;
            }
            catch (Exception ex)
            {

                logger?.LogDebug(ex, $"TcpPing to address '{address}:{port}' failed");
                lastException = ex;
            }
        }

        return pingReply;
    }

    /// <summary>
    /// With an interface index set, the client binds to that interface's first address of the
    /// destination's family on port 0, so the system picks the local port. If the interface has no
    /// such address, the client stays unbound. The wait is bounded by TcpConnectionTimeout, and the
    /// using block closes the socket even when the attempt is still pending.
    /// </summary>
    internal PingReply TcpPing(IPAddress destination, int port)
    {
        var sw = Stopwatch.StartNew();
        TcpClient tcpClient;
        if (this.adapterIndex != 0)
        {
            var address = this.GetAdapterFirstAddress(destination.AddressFamily)?.Address;
            if (address != null)
                tcpClient = new TcpClient(new IPEndPoint(address, 0));
            else
                tcpClient = new TcpClient();
        }
        else
        {
            tcpClient = new TcpClient();
        }
        using (tcpClient)
        {
            var result = tcpClient.BeginConnect(destination, port, null, null);
            var success = result.AsyncWaitHandle.WaitOne(this.TcpConnectionTimeout, true);
            // The wait handle is also signaled when the connect fails, so EndConnect is what turns
            // a refused or failed connect into an exception instead of a Success reply.
            if (success)
                tcpClient.EndConnect(result); // For close Exception

            sw.Stop();
            return new PingReply(
                success ? IPStatus.Success : IPStatus.TimedOut, destination,
                sw.Elapsed);
        }
    }

    /// <summary>
    /// Throws UnknownNetworkInterfaceException when no interface has the stored index. Returns null
    /// when the interface has no address of the family other than ones for which IsAny() holds.
    /// </summary>
    private UnicastIPAddressInformation? GetAdapterFirstAddress(AddressFamily addressFamily)
    {
        var adapter = NetworkInterfaceCatalog.GetAllNetworkInterfaces().FirstOrDefault(p => p.GetIndex() == (NetworkInterfaceIndex)this.adapterIndex) ??
            throw new UnknownNetworkInterfaceException($"Unknown network interface index {this.adapterIndex}", this.adapterIndex);

        return adapter.GetIpAddresses().FirstOrDefault(p => !p.IsAny() && p.Address.AddressFamily == addressFamily);
    }
    /// <summary>
    /// Reports the destination passed in, not the address in the reply, together with the reply's
    /// RoundtripTime.
    /// </summary>
    private PingReply DefaultPing(IPAddress destination)
    {
        using (var pingClient = new System.Net.NetworkInformation.Ping())
        {
            var pingReply = pingClient.Send(destination, this.PingTimeout);
            return new PingReply(pingReply.Status, destination, pingReply.RoundtripTime);
        }
    }

    private PingReply PingWithInterface(IPAddress destination)
    {
        var adapterFirstAddress = this.GetAdapterFirstAddress(destination.AddressFamily)?.Address;
        // BitConverter reads the network-order bytes in machine order, so the uint keeps their
        // memory layout: bytes a,b,c,d become a value with a in its low byte on a little-endian
        // machine, stored in memory as a,b,c,d again. With no IPv4 address on the interface, 0 is
        // passed as the source.
        var spoofSourceAddress = adapterFirstAddress == null ? 0 : BitConverter.ToUInt32(adapterFirstAddress.GetAddressBytes(), 0);

        var destinationAddress = BitConverter.ToUInt32(destination.GetAddressBytes(), 0);
        var sendBuffer = new byte[32];

        var ipOptions = new UnsafeNativeMethods.IP_OPTION_INFORMATION
        {
            Ttl = 255,
            Flags = (byte)IpFlags.None
        };

        // Room for one ICMP_ECHO_REPLY followed by the echoed payload, which the code later reads
        // from right after the structure.
        var allocSize = ReplyStructLength + sendBuffer.Length;

        var replyBuffer = Marshal.AllocHGlobal(allocSize);
        try
        {

            var before = DateTime.Now;

            // With no event handle or callback, the call blocks until a reply arrives or
            // PingTimeout elapses, and returns the number of replies written to replyBuffer.
            var count = UnsafeNativeMethods.IcmpSendEcho2Ex(
                this.IcmpHandle,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                spoofSourceAddress,
                destinationAddress,
                sendBuffer,
                (short)sendBuffer.Length,
                ref ipOptions,
                replyBuffer,
                allocSize,
                this.PingTimeout);

            var duration = DateTime.Now - before;

            UnsafeNativeMethods.ICMP_ECHO_REPLY reply;
            try
            {
                var ptrToStructure = Marshal.PtrToStructure(replyBuffer, typeof(UnsafeNativeMethods.ICMP_ECHO_REPLY)) ??
                                     throw new PingException("Cannot marshal Reply to ICMP_ECHO_REPLY structure");

                reply = (UnsafeNativeMethods.ICMP_ECHO_REPLY)ptrToStructure;
            }
            catch (PingException ex)
            {
                // A PingException from the null check is rethrown unchanged; any other marshalling
                // error is wrapped in a PingException below.
                ExceptionDispatchInfo.Capture(ex).Throw();
                // Won't be here
                throw;
            }
            catch (Exception ex)
            {
                throw new PingException("Cannot marshal Reply to ICMP_ECHO_REPLY structure", ex);
            }

            byte[]? replyBodyData = null;
            if (sendBuffer.Length > 0)
            {
                replyBodyData = new byte[sendBuffer.Length];
                Marshal.Copy(replyBuffer + ReplyStructLength, replyBodyData, 0, sendBuffer.Length);
            }

            // A count of 0 means no reply, so only the status, which the call leaves as its last
            // error, and the measured duration are reported.
            return
                count == 0
                ? new PingReply(count, Marshal.GetLastPInvokeError(), new IPAddress(reply.Address), duration)
                : new PingReply(count, reply.Status, new IPAddress(reply.Address), reply.RoundTripTime, replyBodyData);

        }
        finally
        {
            // Frees the unmanaged reply buffer on every exit, including the throws above.
            Marshal.FreeHGlobal(replyBuffer);
        }
    }

    /// <summary>
    /// disposedValue turns repeated calls, and the finalizer after an explicit Dispose, into
    /// no-ops. The handle is closed whatever the disposing flag is, because it is unmanaged.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposedValue)
            return;
        UnsafeNativeMethods.IcmpCloseHandle(this.IcmpHandle);
        this.disposedValue = true;
    }

    /// <summary>
    /// Marshalled size of the reply structure, computed once; it sets both the buffer size and the
    /// offset of the echoed payload.
    /// </summary>
    private static readonly int ReplyStructLength = Marshal.SizeOf(typeof(UnsafeNativeMethods.ICMP_ECHO_REPLY));

    private readonly int adapterIndex;
    private readonly IDnsResolver dnsResolver;
    private IntPtr? icmpHandle;
    private bool disposedValue;
}
