/*
 * Wraps a TCP connection to an OpenVPN management interface on the loopback address and passes
 * what it reads to a ManagementDataHandler. ConnectAsync starts the connect, and once that
 * finishes a background loop reads while the connection stays established. The loop keeps any
 * partial line in pendingData and hands only whole lines to the handler. Commands go out through
 * WriteAsync as ASCII lines ending in CRLF. Dispose cancels the loop, waits briefly for it, and
 * releases the socket and the handler.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn
{
    /// <summary>
    /// The socket, the cancellation source and the read task are created by ConnectAsync and
    /// released together by Dispose.
    /// </summary>
    internal sealed class ManagementTcpClient : IDisposable
    {
        private const int NetworkStreamTimeout = 2000;

        /// <summary>
        /// Management interface port for OpenVpn
        /// </summary>
        private const int Port = 40742;

        private readonly ILogger<ManagementTcpClient> logger;

        private ManagementDataHandler dataHandler;

        private TcpClient? tcpClient;
        private CancellationTokenSource? cancellationTokenSource;
        private Task? readTask;
        private bool disposedValue;
        private readonly object disposeLockObject = new ();
        /// <summary>
        /// Text after the last newline of earlier reads, joined to the front of the next read.
        /// </summary>
        private string pendingData = string.Empty;

        public ManagementTcpClient(ILogger<ManagementTcpClient> logger, ManagementDataHandler dataHandler)
        {
            this.tcpClient = new TcpClient();
            this.logger = logger;
            this.dataHandler = dataHandler;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs until IsConnected reports the connection gone or cancellation is seen after a read.
        /// An exception is logged and the loop goes on.
        /// </summary>
        private async Task ReadThread(CancellationToken token)
        {
            while(IsConnected())
            {
                try
                {
                    var result = await this.ReadAsync(token).ConfigureAwait(false);
                    if (token.IsCancellationRequested)
                        break;

                    // For example, a pendingData of "ab" and a read of "c\nd" give "abc\nd". The
                    // last newline is at 3, so "d" is kept and "abc\n" is processed. With no
                    // newline, lastIndexOf is -1, so all the text is kept and an empty string is
                    // processed.
                    result = this.pendingData + result;
                    var lastIndexOfNewLineChar = result.LastIndexOf('\n');
                    this.pendingData = result.Substring(lastIndexOfNewLineChar + 1);
                    result = CleanDataFromGarbage(result.Remove(lastIndexOfNewLineChar + 1));

                    // The null check matters after Dispose has cleared the handler.
                    this.dataHandler?.ProcessRaw(result);
                }
                catch(Exception ex)
                {
                    logger.LogError(ex, "Exception while reading data from ManagementTcpClient");
                }
            }
        }

        /// <summary>
        /// Returns the connect task itself, not the read loop. If IsConnected already reports an
        /// established connection, it does nothing.
        /// </summary>
        internal Task ConnectAsync()
        {
            if (IsConnected())
                return Task.CompletedTask;

            if (tcpClient == null)
            {
                // Dispose releases the TcpClient but keeps the reference, so this branch runs only
                // if the field was cleared in some other way.
                tcpClient = new TcpClient();
            }

            logger.LogDebug("Trying to connect to localhost:" + Port);
            cancellationTokenSource = new CancellationTokenSource();

            var p = tcpClient.ConnectAsync(IPAddress.Loopback, Port);

            // The continuation runs whether the connect succeeded or failed. After a failure, the
            // read loop finds the connection not established and ends at once.
            _ = p.ContinueWith(p =>
            {
                try
                {
                    if (!this.disposedValue)
                    {
                        // Captures the source's token now, so a later Dispose can stop this loop
                        // through it.
                        readTask = Task.Run(() => ReadThread(cancellationTokenSource.Token), cancellationTokenSource.Token);
                    }
                }
                catch { }
            }, TaskScheduler.Current);

            return p;
        }

        /// <summary>
        /// With no client, nothing is sent and a completed task is returned.
        /// </summary>
        internal Task WriteAsync(string command)
        {
            if (tcpClient == null)
                return Task.CompletedTask;

            logger.LogDebug("Trying to write command: " + command);

            // ASCII encoding turns any character outside that range into '?'.
            var commandBytes = EncodeCommandText(command + "\r\n");

            var networkStream = GetStream();

            var task = networkStream.WriteAsync(commandBytes, 0, commandBytes.Length);

            return task;
        }

        /// <summary>
        /// Reads at most one receive buffer's worth. Any failure, including cancellation, is logged
        /// and gives an empty string, so the loop above sees no data instead of an exception.
        /// </summary>
        private async Task<string> ReadAsync(CancellationToken cancellationToken)
        {
            try
            {
                var resultBytes = new byte[tcpClient.ReceiveBufferSize];
                var networkStream = GetStream();
                var bytesRead = await networkStream.ReadAsync(resultBytes.AsMemory(0, tcpClient.ReceiveBufferSize), cancellationToken).ConfigureAwait(false);

                // Only the bytes actually read are decoded, so the unused tail of the buffer is
                // left out.
                return DecodeCommandResult(resultBytes[..bytesRead]);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "[ReadAsync] failed");
                return string.Empty;
            }
        }

        /// <summary>
        /// Reports true only when the operating system lists a TCP connection matching both
        /// endpoints of this socket in the Established state. Without a socket or a local endpoint,
        /// it returns false.
        /// </summary>
        internal bool IsConnected()
        {
            if (tcpClient == null || tcpClient.Client?.LocalEndPoint == null)
                return false;

            try
            {
                TcpConnectionInformation? state;

                if (tcpClient.Client.LocalEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // A dual-mode socket reports its addresses in IPv6 form, so each listed
                    // address is mapped to IPv6 before comparing. A connection is matched by both
                    // its ends, as another connection may share the local port (or have left it in
                    // TIME_WAIT). SingleOrDefault throws if more than one connection matches, and
                    // the catch below then reports the client as not connected.
                    state = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().SingleOrDefault(x =>
                        x.LocalEndPoint.Address.MapToIPv6().Equals((tcpClient.Client.LocalEndPoint as IPEndPoint)!.Address)
                        && x.LocalEndPoint.Port.Equals((tcpClient.Client.LocalEndPoint as IPEndPoint)!.Port)
                        && x.RemoteEndPoint.Address.MapToIPv6().Equals((tcpClient.Client.RemoteEndPoint as IPEndPoint)!.Address)
                        && x.RemoteEndPoint.Port.Equals((tcpClient.Client.RemoteEndPoint as IPEndPoint)!.Port));
                }
                else
                {
                    // Without dual mode, the endpoints can be compared directly.
                    state = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().SingleOrDefault(x =>
                        x.LocalEndPoint.Equals(tcpClient.Client.LocalEndPoint) && x.RemoteEndPoint.Equals(tcpClient.Client.RemoteEndPoint));
                }

                // A connection that is closing or closed counts as not connected.
                return state is not null && state.State == TcpState.Established;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "TCP Client connection check failed");
                return false;
            }
        }

        /// <summary>
        /// Asks OpenVPN to send state change notifications as they happen.
        /// </summary>
        internal Task EnableStateNotificationAsync()
            => WriteAsync("state on");

        /// <summary>
        /// Asks OpenVPN to send byte count notifications every 3 seconds.
        /// </summary>
        internal Task EnableByteTrafficNotificationAsync()
            => WriteAsync("bytecount 3");

        private static byte[] EncodeCommandText(string commandText)
        {
            return Encoding.ASCII.GetBytes(commandText);
        }

        private static string DecodeCommandResult(byte[] resultBytes)
        {
            return Encoding.ASCII.GetString(resultBytes);
        }

        /// <summary>
        /// A read may end in the middle of a line, so anything after the last '\n' is dropped
        /// here; the read loop keeps that tail for the next read. For example, "a\nb\0\0" becomes
        /// "a\n". If there is no newline, the input is returned unchanged, and an empty string
        /// stays empty.
        /// </summary>
        private static string CleanDataFromGarbage(string data)
        {
            var result = data;
            var lastIndexOfNewLineChar = data.LastIndexOf('\n');
            if (lastIndexOfNewLineChar != -1)
                result = data.Remove(lastIndexOfNewLineChar + 1);

            return result;
        }

        #region Dispose
        /// <summary>
        /// The lock and the flag make this run once, even if Dispose is called again or from two
        /// threads.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (this.disposeLockObject)
            {
                if (!this.disposedValue)
                {
                    if (disposing)
                    {
                        // Cancelling before waiting lets a pending read complete, so the Wait
                        // below can return. The wait is bounded, as a data handler may dispose
                        // this client from the read loop itself.
                        this.cancellationTokenSource?.Cancel();
                        try { this.readTask?.Wait(NetworkStreamTimeout); } catch { };

                        this.cancellationTokenSource?.Dispose();

                        this.tcpClient.Dispose();
                        // Once the handler is cleared, a read loop still running no longer passes
                        // data on.
                        this.dataHandler = null!;
                    }

                    this.disposedValue = true;
                }
            }
        }

        /// <summary>
        /// Sets both timeouts each time before handing out the client's stream.
        /// </summary>
        private NetworkStream GetStream()
        {
            var networkStream = tcpClient.GetStream();

            networkStream.WriteTimeout = NetworkStreamTimeout;
            networkStream.ReadTimeout = NetworkStreamTimeout;

            return networkStream;
        }
        #endregion
    }
}
