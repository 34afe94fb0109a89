/*
 * Runs an OpenVPN tunnel against local sockets. One test copies a small .NET program to the
 * configured openvpn.exe path, launches it through VpnProcessHandler, and lets OpenVpnTunnel
 * connect, count traffic and stop. Another feeds ManagementDataHandler one management line in two
 * pieces. A third checks that unsigned binaries are refused. All three share
 * SdkProvider.Configuration, so each points it at fresh temporary folders and restores
 * WorkingFolder in a finally block.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Text;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class OpenVpnTunnelTests
{
    /// <summary>
    /// VpnProcessHandler refuses an openvpn.exe (and libraries) not signed with the main module's
    /// certificate, which no file is here; the test starts behind those checks (LaunchAsync, with
    /// the stand-in installed where the configuration looks for openvpn.exe), and OpenVpnTunnel goes
    /// on from there over the management interface.
    /// </summary>
    [Fact]
    public async Task OpenVpnConnectsThroughItsManagementInterfaceReportsTrafficAndStops()
    {
        // The configuration is shared by every test, so the data path and working folder move to
        // new temporary directories and the files the launch writes land only there.
        var config = SdkProvider.Configuration;
        config.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var workingFolder = config.WorkingFolder;
        config.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            await ConnectAndStop(config);
        }
        finally
        {
            config.WorkingFolder = workingFolder;
            // Undoes the "tools" layout that ConnectAndStop sets, so later tests resolve tool
            // paths as before.
            config.SetBinaryToolsDirectoryLayout(null!);
        }
    }

    /// <summary>
    /// A management line that reaches the tunnel in two reads is handled once, whole.
    /// </summary>
    [Fact]
    public async Task AManagementLineSplitOverTwoReadsIsHandledWhole()
    {
        var loggerFactory = SdkProvider.GetRequiredService<ILoggerFactory>();
        using var dataHandler = new ManagementDataHandler(loggerFactory, SdkProvider.Quirk);
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that raises TrafficChanged.
        var counted = new TaskCompletionSource<TrafficCountersEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        dataHandler.TrafficChanged += (_, e) => counted.TrySetResult(e);
        // ConnectAsync takes no address, so the test relies on the client dialing this loopback
        // port. The listener starts first, and the dial waits in its backlog until accepted.
        var listener = new TcpListener(IPAddress.Loopback, 40742);
        listener.Start();
        try
        {
            using var client = new ManagementTcpClient(loggerFactory.CreateLogger<ManagementTcpClient>(), dataHandler);
            await client.ConnectAsync();
            using var management = await listener.AcceptTcpClientAsync();
            var stream = management.GetStream();
            // Together the two writes form ">BYTECOUNT:1234,5678", expected as Rx 1234 and Tx
            // 5678. The pause makes it likely the client reads the first half alone.
            await stream.WriteAsync(Encoding.ASCII.GetBytes(">BYTECOUNT:12"));
            await Task.Delay(500);
            await stream.WriteAsync(Encoding.ASCII.GetBytes("34,5678\r\n"));

            var traffic = await counted.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal((1234L, 5678L), (traffic.Rx, traffic.Tx));
        }
        finally
        {
            listener.Stop();
        }
    }

    private static async Task ConnectAndStop(SdkConfiguration config)
    {
        Directory.CreateDirectory(Path.Combine(config.WorkingFolder, "tools"));
        config.SetBinaryToolsDirectoryLayout("tools");
        var toolDirectory = Directory.CreateDirectory(Path.GetDirectoryName(config.OpenVpnExecutablePath)!).FullName;
        // The copied program is a .NET app host. Under the openvpn.exe name it still loads
        // OpenVpn.Stub.dll with its runtimeconfig and deps files from its own directory, so all
        // three go beside it.
        foreach (var file in new[] { "OpenVpn.Stub.dll", "OpenVpn.Stub.runtimeconfig.json", "OpenVpn.Stub.deps.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(toolDirectory, file));
        }
        File.Copy(Path.Combine(AppContext.BaseDirectory, "OpenVpn.Stub"), config.OpenVpnExecutablePath);

        // Port 0 lets the system choose a free port, which is read back for the server entry the
        // launched program connects to.
        using var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var reply = new byte[100];
        var serverReceived = new TaskCompletionSource<int>();
        // The server records how many bytes its first read got and answers with the 100 zero bytes
        // of reply. It then waits on a one-byte read that returns 0 once the peer closes.
        var serverDone = Task.Run(async () =>
        {
            using var client = await server.AcceptTcpClientAsync();
            serverReceived.SetResult(await client.GetStream().ReadAsync(new byte[1024]));
            await client.GetStream().WriteAsync(reply);
            // OpenVPN closes its connection when it exits.
            return await client.GetStream().ReadAsync(new byte[1]);
        });
        var parameters = new OpenVpnParameters(new Credentials());
        parameters.Credentials.Servers.Add(new ProvidedServer { IPv4 = "127.0.0.1", Port = ((IPEndPoint)server.LocalEndpoint).Port });

        // The tunnel gets the same handler that launches the process; IsLaunched on it is checked
        // after the stop.
        var handler = SdkProvider.GetRequiredService<VpnProcessHandler>();
        using var tunnel = new OpenVpnTunnel(config, handler, SdkProvider.Quirk, SdkProvider.GetRequiredService<ILoggerFactory>());
        var states = new List<StateChangedEventArgs>();
        var connected = new TaskCompletionSource();
        var traffic = new TaskCompletionSource<TrafficCountersEventArgs>();
        // Events may arrive on other threads, so the list is locked and the connection is
        // signalled through a task.
        tunnel.StateChanged += (_, e) =>
        {
            lock (states) states.Add(e);
            if (e.State == OperationalState.TunnelConnected) connected.TrySetResult();
        };
        tunnel.TrafficChanged += (_, e) => traffic.TrySetResult(e);

        // The launch comes before StartVpn. "TCP" matches Protocol.OpenVpnTcp, and every file path
        // comes from the temporary configuration.
        await handler.LaunchAsync(config.OpenVpnExecutablePath, "TCP", parameters.Credentials.Servers, parameters.UserName, parameters.Password,
            parameters.Certificate, false, false, config.OpenVpnDataPath, config.OpenVpnAuthFilePath, config.OpenVpnCertificateFilePath,
            config.OpenVpnConfigFilePath, config.OpenVpnLogFilePath);
        await tunnel.StartVpn(parameters, CancellationToken.None);

        await connected.Task.WaitAsync(TimeSpan.FromSeconds(20));
        var counters = await traffic.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Rx must equal the 100 bytes the server sent and Tx the bytes it first read; if that read
        // got 37 bytes, the pair is (100, 37).
        Assert.Equal((reply.Length, (long)await serverReceived.Task), (counters.Rx, counters.Tx));
        Assert.Equal("127.0.0.1", tunnel.GetConnectedServerInfo()?.IPv4);

        await tunnel.StopVpn();

        // After the stop the process is gone, and its closed connection makes the server's last
        // read return 0.
        Assert.False(handler.IsLaunched());
        Assert.Equal(0, await serverDone.WaitAsync(TimeSpan.FromSeconds(5)));
        // Single fails unless exactly one interface carries 127.0.0.1.
        var loopbackIndex = NetworkInterface.GetAllNetworkInterfaces()
            .Single(p => p.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(IPAddress.Loopback)))
            .GetIPProperties().GetIPv4Properties().Index;
        lock (states)
        {
            // Exactly these three states in order; states[1] is the Connected event, whose adapter
            // must be loopback.
            Assert.Equal([OperationalState.TunnelConnecting, OperationalState.TunnelConnected, OperationalState.TunnelDisconnected], states.Select(e => e.State));
            Assert.Equal(loopbackIndex, states[1].TunnelAdapterIndex);
        }
    }

    /// <summary>
    /// With openvpn.exe and its libraries in place but not signed, the start is refused before any
    /// file with the credentials is written.
    /// </summary>
    [Fact]
    public async Task UnsignedOpenVpnIsRefusedBeforeTheCredentialsAreWritten()
    {
        var config = SdkProvider.Configuration;
        config.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        var workingFolder = config.WorkingFolder;
        config.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(config.OpenVpnExecutablePath)!);
            foreach (var file in new[] { config.OpenVpnExecutablePath, config.OpenVpnLibcryptoLibraryPath, config.OpenVpnLibpkcsLibraryPath, config.OpenVpnLibsslLibraryPath, config.OpenVpnVcruntimeLibraryPath })
            {
                // Every executable and library path gets a file that exists but carries no
                // signature.
                File.WriteAllText(file, "not signed");
            }
            var handler = SdkProvider.GetRequiredService<VpnProcessHandler>();
            using var tunnel = new OpenVpnTunnel(config, handler, SdkProvider.Quirk, SdkProvider.GetRequiredService<ILoggerFactory>());

            // The outer OpenVpnTunnelException wraps the SecurityException from the signature
            // check.
            var refused = await Assert.ThrowsAsync<OpenVpnTunnelException>(() => tunnel.StartVpn(new OpenVpnParameters(new Credentials()), CancellationToken.None));

            Assert.IsType<SecurityException>(refused.InnerException);
            Assert.False(handler.IsLaunched());
            // With nothing launched and no auth file written, the check ran before the credentials
            // reached disk.
            Assert.False(File.Exists(config.OpenVpnAuthFilePath));
        }
        finally
        {
            config.WorkingFolder = workingFolder;
        }
    }

    private sealed record OpenVpnParameters(Credentials Credentials) : IStartOpenVpnTunnelParameters
    {
        public Protocol Protocol => Protocol.OpenVpnTcp;
        public bool EnableKillSwitch => false;
        public bool EnablePreventIpLeak => false;
        public bool BlockLocalNetworks => false;
        public bool RouteViaVpnEnabled => false;
        public string AccessToken => "token";
        /// <summary>
        /// A PEM frame with no body. The user name and password are the ones ConnectAndStop hands
        /// to LaunchAsync.
        /// </summary>
        public string Certificate => "-----BEGIN CERTIFICATE-----\n-----END CERTIFICATE-----";
        public string UserName => "user";
        public string Password => "secret";
        public bool EnableLogging => false;
    }
}
