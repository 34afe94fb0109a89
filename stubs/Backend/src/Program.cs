// Stands in for the VPN backend user API, the WireGuard node API, the reporting endpoint and the
// unified configuration distribution server: see BackendStub.cs.
using System;
using System.Threading.Tasks;

namespace Backend.Stub;

public static class Program
{
    /// <summary>
    /// Usage: Backend.Stub PORT DATAFILE. Serves on http://127.0.0.1:PORT/ until Ctrl+C.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: Backend.Stub PORT DATAFILE");
            return 2;
        }

        await using var stub = await BackendStub.StartAsync(port, args[1]);
        Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/ with data from {args[1]}");
        await stub.WaitForShutdownAsync();
        return 0;
    }
}
