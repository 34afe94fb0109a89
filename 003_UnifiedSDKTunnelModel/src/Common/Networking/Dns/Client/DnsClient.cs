namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client;

using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using Backend.UserApi.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Common.Networking;

/// <summary>
/// UDP DNS client. A server given to the constructor overrides any list passed to Resolve. Without
/// one, the given list or the system servers are queried.
/// </summary>
internal sealed class DnsClient
{
    /// <summary>
    /// Milliseconds. Used for each socket send and receive and also as the limit checked in the
    /// receive loop.
    /// </summary>
    private const int SocketTimeout = 3000;
    private const int DnsPort = 53;

    private readonly IPAddress? dnsServer;

    internal DnsClient()
    {
    }

    internal DnsClient(IPAddress dnsServer)
    {
        this.dnsServer = dnsServer;
    }

    internal async Task<DnsMessage> ResolveAsync(string address, List<IPAddress>? dnsServers = null)
    {
        var result = await this.Resolve(address, dnsServers).ConfigureAwait(false);

        return result;
    }

    internal async Task<DnsMessage> ResolveAsync(string address, RecordType type, List<IPAddress>? dnsServers = null)
    {
        var result = await this.Resolve(address, type, dnsServers).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Resolves both A and AAAA DNS records for the host address and combines the results.
    /// </summary>
    /// <param name="address">Host name or IP address to resolve</param>
    /// <param name="dnsServers">Send DNS request to the specified DNS servers or system DNS servers if the list is null</param>
    /// <returns>A DNS packet DNS response packet</returns>
    /// <exception cref="ArgumentException">Throws if the domain length is greater than 255 characters.</exception>
    /// <exception cref="SystemDnsServersNotFoundException">Throws if no system DNS servers found.</exception>
    /// <exception cref="InvalidDataException">Throws if DNS server returns and invalid DNS packet</exception>
    /// <exception cref="UnexpectedDnsCommandCodeException">Throws if DNS server returns an unexpected response</exception>
    /// <exception cref="EntryPointNotFoundException">Throws if DNS server or system DNS servers not found.</exception>
    internal async Task<DnsMessage> Resolve(string address, List<IPAddress>? dnsServers = null)
    {
        // Only null falls back to the system servers. An empty list is kept and ends in
        // SystemDnsServersNotFoundException.
        if (dnsServers == null)
        {
            dnsServers = NetworkInterfaceCatalog.GetSystemDnsServers().ToList();
        }

        // A and AAAA are queried in parallel. If either query fails, the combined result fails.
        var resolveATask = Task.Run(async () => await this.Resolve(address, RecordType.A, dnsServers).ConfigureAwait(false));
        var resolveAAAATask = Task.Run(async () => await this.Resolve(address, RecordType.AAAA, dnsServers).ConfigureAwait(false));

        await Task.WhenAll(resolveATask, resolveAAAATask).ConfigureAwait(false);

        // Both tasks have already completed; these awaits only unwrap the results.
        var (resultA, resultAAAA) = (await resolveATask.ConfigureAwait(false), await resolveAAAATask.ConfigureAwait(false));

        return new DnsMessage(resultA, resultAAAA);
    }

    /// <summary>
    /// Resolves DNS record by specified type on the host address
    /// </summary>
    /// <param name="address">Host name or IP address to resolve</param>
    /// <param name="type">RecordType.A for IPv4, RecordType.AAAA for IPv6</param>
    /// <param name="dnsServers">Send DNS request to the specified DNS servers or system DNS servers if the list is null</param>
    /// <returns>A DNS packet DNS response packet</returns>
    /// <exception cref="ArgumentException">Throws if the domain length is greater than 255 characters.</exception>
    /// <exception cref="SystemDnsServersNotFoundException">Throws if no system DNS servers found</exception>
    /// <exception cref="InvalidDataException">Throws if DNS server returns an invalid DNS packet</exception>
    /// <exception cref="UnexpectedDnsCommandCodeException">Throws if DNS server returns an unexpected response</exception>
    /// <exception cref="EntryPointNotFoundException">Throws if DNS server or system DNS servers not found</exception>
    internal async Task<DnsMessage> Resolve(string address, RecordType type, List<IPAddress>? dnsServers = null)
    {
        var dnsServerList = this.dnsServer == null
            ? dnsServers ?? NetworkInterfaceCatalog.GetSystemDnsServers().ToList()
            : new List<IPAddress>(1)
            {
                this.dnsServer,
            };

        // check whether the DNS server has been set
        if (dnsServerList.Count == 0)
        {
            throw new SystemDnsServersNotFoundException();
        }

        // Random ID over the full 16-bit range 0–65535; the upper bound is exclusive, hence the +
        // 1. Each record type gets its own ID.
        var request = new DnsMessage
        {
            ID = (ushort)RandomNumberGenerator.GetInt32(0, ushort.MaxValue + 1),
            Questions = new[]
            {
                new DnsQuestion
                {
                    Name = address,
                    Class = RecordClass.Internet,
                    Type = type,
                },
            },
        };

        // Shared across servers so the first successful reply cancels the remaining queries.
        using var cts = new CancellationTokenSource();

        // All servers are queried at once, and the first successful reply wins.
        var resolveTasks = dnsServerList.Select(x => Task.Run(async () => await ResolveAddress(x, request, cts.Token).ConfigureAwait(false))).ToList();

        Exception? lastException = null;

        do
        {
            var completedTask = await Task.WhenAny(resolveTasks).ConfigureAwait(false);

            // Removing each finished task guarantees the loop ends once every server has answered
            // or failed.
            resolveTasks.Remove(completedTask);

            if (completedTask.Status == TaskStatus.RanToCompletion)
            {
                try
                {
                    var result = await completedTask.ConfigureAwait(false);

                    cts.Cancel();

                    // waits another task to terminate it, if the other task is completed with a different message
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await Task.WhenAll(resolveTasks).ConfigureAwait(false);
                        }
                        catch
                        {
                            // ignored
                        }
                    });

                    return result;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }
            }
            else if (completedTask.IsFaulted && completedTask.Exception != null)
            {
                // Unwraps the AggregateException so the caller sees the server's actual error.
                lastException = completedTask.Exception.InnerException ?? completedTask.Exception;
            }
        }
        while (resolveTasks.Count > 0);

        // Keeps the original stack trace. The next line is never reached and only satisfies the
        // compiler.
        ExceptionDispatchInfo.Capture(lastException!).Throw();
        throw new InvalidOperationException("Should never happen.", lastException);
    }

    private static Task<DnsMessage> ResolveAddress(IPAddress dnsServer, DnsMessage request, CancellationToken token)
        => Task.Run(() =>
        {
            // The socket family matches the server, so IPv4 and IPv6 servers both work.
            using var clientSocket = new Socket(dnsServer.AddressFamily, SocketType.Dgram, ProtocolType.Udp)
            {
                ReceiveTimeout = SocketTimeout,
                SendTimeout = SocketTimeout,
            };

            // The token is checked between blocking calls. A Receive that is already blocked ends
            // only through ReceiveTimeout.
            token.ThrowIfCancellationRequested();

            var responseData = new byte[clientSocket.ReceiveBufferSize];
            var endpoint = new IPEndPoint(dnsServer, DnsPort);

            // Connecting a UDP socket fixes the peer, so datagrams from other addresses are not
            // received.
            clientSocket.Connect(endpoint);

            token.ThrowIfCancellationRequested();

            byte[] sBuffer = request.GetBytes();

            clientSocket.Send(sBuffer);

            token.ThrowIfCancellationRequested();

            var receiveStopwatch = Stopwatch.StartNew();
            DnsMessage response;

            do
            {
                // Elapsed time is checked only before each Receive, so mismatched replies can
                // stretch the wait. A stray reply at 2900 ms followed by a full 3000 ms Receive
                // gives about 5900 ms.
                if (receiveStopwatch.ElapsedMilliseconds > SocketTimeout)
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }

                int length = clientSocket.Receive(responseData);

                token.ThrowIfCancellationRequested();

                // Replies whose ID differs from the request, such as late answers to earlier
                // queries, are skipped by the loop condition.
                response = new DnsMessage(responseData);
            }
            while (response.ID != request.ID);

            clientSocket.Dispose();

            return response;
        }, token);
}
