// Stand-in for hydra.exe's tunnel manager (the ITunnelManager object hydra.exe registers in the
// Running Object Table under "<executable name>:<process id>"), in process. Keeps the tunnel's
// configuration, device and state, and calls the assigned ITunnelController back the way hydra.exe
// does: after Start it connects to the first server of the configuration's default route (on the
// first backend pool's port), reports NotifyState Connecting then Connected, AuditTraffic with
// the bytes sent to and received from that server, and, with outstanding sockets audited,
// AuditSocketCreate and AuditSocketClose for that connection; NotifyFin and NotifyExit on Quit.
// Its network device is the interface of this machine that the route to that server leaves by.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;

namespace Foundation.ExtProc.Hydra.ComTypes;

internal sealed class TunnelManager : ITunnelManager
{
    private readonly object sync = new();
    private readonly StringBuilder connectionLog = new();
    private readonly Dictionary<uint, Socket> protectedSockets = new();
    private ITunnelController? controller;
    private TcpClient? connection;
    private long bytesSent;
    private long bytesReceived;
    private string? configuration;
    private NETWORK_DEVICE_INFO? device;
    private Guid sessionId;
    private uint lastSocketHandle;
    private int rotCookie;

    /// <summary>
    /// What hydra.exe does once it runs: registers its tunnel manager in the Running Object Table
    /// under "&lt;executable name&gt;:&lt;process id&gt;" (revoked when it quits).
    /// </summary>
    internal static TunnelManager Run(string item)
    {
        var manager = new TunnelManager();
        UnsafeNativeMethods.GetRunningObjectTable(0, out var rot).ThrowIfFailed();
        UnsafeNativeMethods.CreateItemMoniker(null, item, out var moniker).ThrowIfFailed();
        new HRESULT(rot.Register(0, manager, moniker, out manager.rotCookie)).ThrowIfFailed();
        return manager;
    }

    internal TunnelState State { get; private set; } = TunnelState.TunnelIdle;
    internal string? LocalAddress { get; private set; }
    internal string? RemoteAddress { get; private set; }
    internal string? SubnetMask { get; private set; }
    internal string? IsolatedStoragePath { get; private set; }
    internal string? PemCertificate { get; private set; }
    internal string? AdapterName { get; private set; }
    internal bool AuditOutstandingSockets { get; private set; }
    internal bool AuditTraffic { get; private set; }
    internal bool Dhcp { get; private set; }
    internal bool FireshieldDomainBlocked { get; private set; }
    internal int? ExitCode { get; private set; }

    public void AssignController(ITunnelController controller) => this.controller = controller;

    public void AssignConfiguration(string configuration)
    {
        JObject.Parse(configuration);
        this.configuration = configuration;
    }

    public void AssignInterfaceConfiguration(string localAddress, string remoteAddress, string subnetMask) =>
        (LocalAddress, RemoteAddress, SubnetMask) = (localAddress, remoteAddress, subnetMask);

    public void AssignIsolatedStoragePath(string path) => IsolatedStoragePath = path;

    public void AssignPemCertificate(string certificate) => PemCertificate = certificate;

    public void EnableAuditOutstandingSockets(bool enable) => AuditOutstandingSockets = enable;

    public void EnableAuditTraffic(bool enable) => AuditTraffic = enable;

    public void EnableDhcp(bool enable) => Dhcp = enable;

    public void EnableFireshieldDomainBlocked(bool enable) => FireshieldDomainBlocked = enable;

    public void SetWinTunAdapterName(string name) => AdapterName = name;

    public NETWORK_DEVICE_INFO InitNetworkDevice(NetDeviceType type, string[] hints)
    {
        var server = (string?)ConnectedServer()?["ips"]?.FirstOrDefault();
        if (server == null || LocalAddress == null)
        {
            throw new InvalidOperationException("The configuration with a server and the interface configuration are not assigned.");
        }
        lock (sync)
        {
            device ??= new NETWORK_DEVICE_INFO { VirtualAdapterIndex = (uint)RouteInterface(IPAddress.Parse(server)).GetIndex().Index };
            Log($"device {type} '{AdapterName}' index {device.Value.VirtualAdapterIndex} {LocalAddress}/{SubnetMask}");
            return device.Value;
        }
    }

    public void Start()
    {
        var controller = this.controller ?? throw new InvalidOperationException("No controller assigned.");
        lock (sync)
        {
            if (State is TunnelState.TunnelConnecting or TunnelState.TunnelConnected)
            {
                throw new InvalidOperationException("The tunnel is already started.");
            }
            sessionId = Guid.NewGuid();
        }
        // hydra.exe reports from its own threads once Start has returned.
        Task.Run(() =>
        {
            if (configuration == null || device == null)
            {
                Log("start failed: no configuration or network device");
                controller.NotifyError(TunnelError.Config);
                return;
            }
            SetState(controller, TunnelState.TunnelConnecting);
            var address = (string?)ConnectedServer()?["ips"]?.FirstOrDefault();
            if (address == null)
            {
                Log("start failed: no server in the configuration");
                controller.NotifyError(TunnelError.Config);
                return;
            }
            var port = (int?)JObject.Parse(configuration).SelectToken("modules.tranceport.backend.pools[0].port") ?? 443;
            NetworkStream stream;
            byte[] sockAddr;
            try
            {
                var client = new TcpClient();
                lock (sync) connection = client;
                client.Connect(address, port);
                stream = client.GetStream();
                // The socket's local address as sockaddr_in (an IPv4-mapped address as IPv4).
                var local = (IPEndPoint)client.Client.LocalEndPoint!;
                sockAddr = new IPEndPoint(local.Address.MapToIPv4(), local.Port).ToBytes();
                // The session id opens the session with the server.
                var hello = sessionId.ToByteArray();
                stream.Write(hello);
                Interlocked.Add(ref bytesSent, hello.Length);
            }
            catch (Exception exception) when (exception is SocketException or IOException or ObjectDisposedException)
            {
                Log($"connect to {address}:{port} failed: {exception.Message}");
                controller.NotifyError(TunnelError.Connect);
                return;
            }
            Log($"connected to {address}:{port}");
            SetState(controller, TunnelState.TunnelConnected);
            if (AuditOutstandingSockets)
            {
                controller.AuditSocketCreate(sockAddr, (byte)ProtocolType.Tcp);
            }
            Receive(controller, stream);
            if (AuditOutstandingSockets)
            {
                controller.AuditSocketClose(sockAddr, (byte)ProtocolType.Tcp);
            }
        });
    }

    /// <summary>
    /// Counts what the server sends until the connection ends, reporting the traffic after each read.
    /// </summary>
    private void Receive(ITunnelController controller, NetworkStream stream)
    {
        var buffer = new byte[8192];
        try
        {
            int read;
            while ((read = stream.Read(buffer)) > 0)
            {
                Interlocked.Add(ref bytesReceived, read);
                if (AuditTraffic)
                {
                    controller.AuditTraffic(Counters());
                }
            }
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException)
        {
        }
    }

    private TRAFFIC_COUNTERS Counters()
    {
        var rx = (ulong)Interlocked.Read(ref bytesReceived);
        var tx = (ulong)Interlocked.Read(ref bytesSent);
        return new TRAFFIC_COUNTERS { RxHi = (uint)(rx >> 32), RxLo = (uint)rx, TxHi = (uint)(tx >> 32), TxLo = (uint)tx };
    }

    public void Quit(int error)
    {
        var controller = this.controller;
        lock (sync)
        {
            if (ExitCode != null)
            {
                return;
            }
            ExitCode = error;
            device = null;
            connection?.Dispose();
        }
        Log($"quit {error}");
        if (rotCookie != 0 && UnsafeNativeMethods.GetRunningObjectTable(0, out var rot).Succeeded)
        {
            rot.Revoke(rotCookie);
        }
        if (controller != null)
        {
            SetState(controller, TunnelState.TunnelDisconnected);
            controller.NotifyFin();
            controller.NotifyExit(error);
        }
    }

    public Guid QuerySessionId() => sessionId;

    public string QueryConnectedServerInfo() => State == TunnelState.TunnelConnected ? ConnectedServer()?.ToString() ?? string.Empty : string.Empty;

    public string QueryConnectionLog()
    {
        lock (sync) return connectionLog.ToString();
    }

    public string DebugGetConfiguration() => configuration ?? string.Empty;

    public string GetVersionString() => typeof(TunnelManager).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;

    public PROTECTED_SOCKET_INFO CreateProtectedSocket(int processId)
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        var protocolInfo = socket.DuplicateAndClose(processId).ProtocolInformation;
        lock (sync)
        {
            protectedSockets[++lastSocketHandle] = socket;
            return new PROTECTED_SOCKET_INFO { ProtocolInfo = protocolInfo, Handle = lastSocketHandle };
        }
    }

    public void ReleaseProtectedSocket(uint handle)
    {
        lock (sync)
        {
            if (protectedSockets.Remove(handle, out var socket))
            {
                socket.Dispose();
            }
        }
    }

    /// <summary>
    /// The first server descriptor of the default route, the one this tunnel connects to.
    /// </summary>
    private JObject? ConnectedServer() =>
        configuration == null ? null : JObject.Parse(configuration).SelectTokens("sd.routes.default.sections[*].servers[*]").OfType<JObject>().FirstOrDefault();

    /// <summary>
    /// The interface holding the address that a socket connected to the server is bound to (a UDP
    /// connect sends nothing).
    /// </summary>
    private static NetworkInterface RouteInterface(IPAddress server)
    {
        using var probe = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        probe.Connect(server, 443);
        var local = ((IPEndPoint)probe.LocalEndPoint!).Address;
        return NetworkInterface.GetAllNetworkInterfaces().First(i => i.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(local)));
    }

    private void SetState(ITunnelController controller, TunnelState state)
    {
        State = state;
        Log($"state {state}");
        controller.NotifyState(state);
    }

    private void Log(string line)
    {
        lock (sync) connectionLog.AppendLine($"{DateTime.UtcNow:O} {line}");
    }
}
