// Stands in for the VPN backend user API, the WireGuard node API, the reporting endpoint and the
// unified configuration distribution server: see BackendStub.cs.
using System;
using System.Threading.Tasks;

namespace Backend.Stub;

public static class Program
{
    /// <summary>
    /// Usage: Backend.Stub PORT DATAFILE [NODEPORT]. Serves on http://127.0.0.1:PORT/ until Ctrl+C,
    /// and the WireGuard node API on https://127.0.0.1:NODEPORT/.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        int nodePort = 0;
        if (args.Length is < 2 or > 3 || !int.TryParse(args[0], out var port) || (args.Length == 3 && !int.TryParse(args[2], out nodePort)))
        {
            Console.Error.WriteLine("usage: Backend.Stub PORT DATAFILE [NODEPORT]");
            return 2;
        }

        await using var stub = await BackendStub.StartAsync(port, args[1], args.Length == 3 ? nodePort : null);
        Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/ with data from {args[1]}");
        if (args.Length == 3)
            Console.WriteLine($"WireGuard node API on https://127.0.0.1:{nodePort}/ (its certificate is trusted for this user until exit)");
        await stub.WaitForShutdownAsync();
        return 0;
    }
}
