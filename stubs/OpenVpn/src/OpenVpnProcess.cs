// Stands in for openvpn.exe's management interface and tunnel connection: see Program.cs.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenVpn.Stub;

/// <summary>
/// Serves one management client at a time and starts the connection on a pool thread at the first
/// "state on". Run returns once Exit sets the event under the shared lock. Unlike OpenVPN, it opens
/// no tunnel device and does no TLS: the link carries only the raw bytes of the credentials file.
/// </summary>
internal sealed class OpenVpnProcess : IDisposable
{
    private readonly List<List<string>> options;
    private readonly TcpListener management;
    private readonly ManualResetEventSlim exit = new();
    private readonly object sync = new();
    private NetworkStream? client;
    private bool stateOn;
    private Timer? byteCountTimer;
    private Task? tunnel;
    private Socket? remote;
    private long bytesIn;
    private long bytesOut;
    private int exitCode;

    internal OpenVpnProcess(List<List<string>> options)
    {
        this.options = options;
        var address = Option("management") ?? throw new ArgumentException("--management is missing.");
        management = new TcpListener(IPAddress.Parse(address[0]), int.Parse(address[1]));
    }

    internal int Run()
    {
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
        {
            context.Cancel = true;
            Exit("SIGTERM");
        });
        if (OperatingSystem.IsWindows() && Option("service") is [var eventName, ..])
        {
            // The exit event VpnProcessHandler sets to ask for the shutdown.
            var serviceEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            ThreadPool.RegisterWaitForSingleObject(serviceEvent, (_, _) => Exit("exit-with-notification"), null, Timeout.Infinite, true);
        }

        management.Start();
        Log($"MANAGEMENT: TCP Socket listening on {management.LocalEndpoint}");
        _ = Task.Run(ServeManagementAsync);
        exit.Wait();
        return exitCode;
    }

    public void Dispose()
    {
        byteCountTimer?.Dispose();
        if (remote is { Connected: true })
        {
            remote.Shutdown(SocketShutdown.Both);
        }

        remote?.Dispose();
        management.Stop();
        exit.Dispose();
    }

    private List<string>? Option(string name) => Options(name).FirstOrDefault();

    private IEnumerable<List<string>> Options(string name) => options.Where(p => p[0] == "--" + name).Select(p => p.Skip(1).ToList());

    private async Task ServeManagementAsync()
    {
        while (!exit.IsSet)
        {
            TcpClient accepted;
            try
            {
                accepted = await management.AcceptTcpClientAsync();
            }
            catch (Exception exception) when (exception is SocketException or ObjectDisposedException)
            {
                return;
            }

            using (accepted)
            {
                lock (sync) client = accepted.GetStream();
                Log($"MANAGEMENT: Client connected from {accepted.Client.RemoteEndPoint}");
                Write(">INFO:OpenVPN Management Interface Version 5 -- type 'help' for more info");
                using var reader = new StreamReader(accepted.GetStream(), Encoding.ASCII);
                try
                {
                    string? line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                catch (IOException)
                {
                }

                lock (sync) client = null;
                Log("MANAGEMENT: Client disconnected");
            }
        }
    }

    private void Command(string[] words)
    {
        switch (words)
        {
            case ["state", "on"]:
                Write("SUCCESS: real-time state notification set to ON");
                lock (sync) stateOn = true;
                // The tunnel starts once a manager follows its states (as if held until then).
                lock (sync) tunnel ??= Task.Run(Connect);
                break;
            case ["bytecount", var text] when int.TryParse(text, out var seconds):
                lock (sync)
                {
                    byteCountTimer?.Dispose();
                    byteCountTimer = seconds > 0
                        ? new Timer(_ => Write($">BYTECOUNT:{Interlocked.Read(ref bytesIn)},{Interlocked.Read(ref bytesOut)}"), null, seconds * 1000, seconds * 1000)
                        : null;
                }
                Write("SUCCESS: bytecount interval changed");
                break;
            default:
                // OpenVPN also answers help, status, signal and many more commands; here only the
                // two above succeed.
                Write("ERROR: unknown command, enter 'help' for more options");
                break;
        }
    }

    /// <summary>
    /// Connects to the first --remote that answers, sends the --auth-user-pass credentials, and
    /// counts what goes each way until the connection ends.
    /// </summary>
    private void Connect()
    {
        var tcp = !string.Equals(Option("proto")?.FirstOrDefault(), "UDP", StringComparison.OrdinalIgnoreCase);
        var credentials = Option("auth-user-pass") is [var authFile, ..] ? File.ReadAllBytes(authFile) : [];
        // Each --remote is tried once, whereas OpenVPN by default retries without limit.
        foreach (var endpoint in Options("remote"))
        {
            if (endpoint is not [var host, var portText, ..] || !int.TryParse(portText, out var port))
            {
                continue;
            }

            SetState(tcp ? "TCP_CONNECT" : "RESOLVE", string.Empty);
            var address = IPAddress.TryParse(host, out var parsed) ? parsed : Dns.GetHostAddresses(host)[0];
            var socket = new Socket(address.AddressFamily, tcp ? SocketType.Stream : SocketType.Dgram, tcp ? ProtocolType.Tcp : ProtocolType.Udp);
            try
            {
                socket.Connect(address, port);
                SetState("AUTH", string.Empty);
                Interlocked.Add(ref bytesOut, socket.Send(credentials));
                var buffer = new byte[8192];
                var read = socket.Receive(buffer);
                if (read == 0)
                {
                    Log("AUTH: Received control message: AUTH_FAILED");
                    socket.Dispose();
                    Exit("auth-failure", 1);
                    return;
                }

                Interlocked.Add(ref bytesIn, read);
                lock (sync) remote = socket;
                var local = (IPEndPoint)socket.LocalEndPoint!;
                Log($"Initialization Sequence Completed ({local.Address} to {address}:{port})");
                // The tunnel-address field gets the socket's own local address rather than a
                // server-assigned one. The states OpenVPN reports between AUTH and CONNECTED, such
                // as GET_CONFIG and ASSIGN_IP, never appear.
                SetState("CONNECTED", "SUCCESS", local.Address.ToString(), address.ToString(), port.ToString());
                while ((read = socket.Receive(buffer)) > 0)
                {
                    Interlocked.Add(ref bytesIn, read);
                }

                // The stub stays up here with no link and no further state line, where OpenVPN
                // would restart and reconnect.
                Log("Connection reset by the server");
                return;
            }
            catch (Exception exception) when (exception is SocketException or ObjectDisposedException)
            {
                Log($"{(tcp ? "TCP" : "UDP")}: connect to [AF_INET]{address}:{port} failed: {exception.Message}");
                socket.Dispose();
            }
        }

        if (!exit.IsSet)
        {
            Log("All connections have been connect-retry-max times unsuccessful, exiting");
            Exit("connection-failed", 1);
        }
    }

    /// <summary>
    /// Ends the process: with 0 when asked to stop, with 1 (as a fatal error) when the connection
    /// failed.
    /// </summary>
    private void Exit(string reason, int code = 0)
    {
        lock (sync)
        {
            if (exit.IsSet)
            {
                return;
            }

            exitCode = code;
            SetState("EXITING", reason);
            Log($"{reason} received, process exiting");
            exit.Set();
        }
    }

    /// <summary>
    /// The state line real OpenVPN writes: time,state,description,local tunnel address,remote
    /// address,remote port,local address,local port.
    /// </summary>
    private void SetState(string name, string description, string local = "", string remoteAddress = "", string remotePort = "")
    {
        lock (sync)
        {
            if (stateOn)
            {
                Write($">STATE:{DateTimeOffset.UtcNow.ToUnixTimeSeconds()},{name},{description},{local},{remoteAddress},{remotePort},,");
            }
        }
    }

    private void Write(string line)
    {
        var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
        lock (sync)
        {
            try
            {
                client?.Write(bytes);
            }
            catch (Exception exception) when (exception is IOException or ObjectDisposedException)
            {
            }
        }
    }

    private void Log(string line)
    {
        if (Option("log-append") is [var logFile, ..])
        {
            lock (sync) File.AppendAllText(logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
        }
    }
}
