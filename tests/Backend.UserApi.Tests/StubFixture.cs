using System.Net;
using System.Net.Sockets;
using Backend.Stub;
using Backend.UserApi;
using Backend.UserApi.Model.Network;
using Xunit;

// HttpClientManager keeps the backend addresses process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.UserApi.Tests;

/// <summary>
/// The backend stand-in on 127.0.0.1 with the sample data file, shared by the tests.
/// </summary>
public sealed class StubFixture : IAsyncLifetime
{
    public BackendStub Stub { get; private set; } = null!;

    public int Port { get; } = FreePort();

    public Uri BaseUri => new($"http://127.0.0.1:{Port}/");

    public async Task InitializeAsync()
        => Stub = await BackendStub.StartAsync(Port, Path.Combine(AppContext.BaseDirectory, "backend-data.json"));

    public async Task DisposeAsync() => await Stub.DisposeAsync();

    /// <summary>
    /// A service on the stand-in with no reserve addresses, direct requests, and a resolver that
    /// knows the given hosts only.
    /// </summary>
    public BackendService NewService(Uri? baseUri = null, Uri[]? reserve = null, params (string Host, string Address)[] hosts)
    {
        var service = new BackendService(baseUri ?? BaseUri, reserve ?? Array.Empty<Uri>(), new TestResolver(hosts));
        service.UseCustomHttpClientHandler = false;
        return service;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

[CollectionDefinition("stub")]
public class StubCollection : ICollectionFixture<StubFixture> { }

/// <summary>
/// Answers from a fixed host table; an unknown host is not found, as with a real resolver.
/// </summary>
internal sealed class TestResolver : IDnsResolver
{
    private readonly Dictionary<string, IPAddress> hosts;

    public TestResolver((string Host, string Address)[] hosts)
        => this.hosts = hosts.ToDictionary(x => x.Host, x => IPAddress.Parse(x.Address));

    public HostEntry FromCache(string host) => Resolve(host);

    public HostEntry Resolve(string host, bool noCache = false, int? timeout = null, IEnumerable<IPAddress>? dnsServers = null)
        => hosts.TryGetValue(host, out var address) ? new HostEntry(host, address) : throw new SocketException((int)SocketError.HostNotFound);

    public IEnumerable<HostEntry> Resolve(IEnumerable<string> hosts, bool noCache = false, int? timeout = null)
        => hosts.Where(this.hosts.ContainsKey).Select(h => Resolve(h)).ToList();

    public Task<HostEntry> ResolveAsync(string host, bool noCache = false, int? timeout = null, IEnumerable<IPAddress>? dnsServers = null)
        => Task.FromResult(Resolve(host));

    public Task<IEnumerable<HostEntry>> ResolveAsync(IEnumerable<string> hosts, bool noCache = false, int? timeout = null)
        => Task.FromResult(Resolve(hosts));

    public void UpdateCache() { }
}
