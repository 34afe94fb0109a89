// Stands in for the VPN backend user API (login, token refresh, logout, current user, remaining
// traffic, counters, credentials, provide, locations, feedback, remote config), the WireGuard node
// API (connect, update, watch, disconnect), the reporting endpoint and the unified configuration
// distribution server (auth, check, config). It answers from the data file it is started with and
// keeps in memory what those servers keep: access tokens, activated devices, issued VPN credentials,
// WireGuard sessions, configuration tokens, feedback and reported events. The node API is served
// over HTTPS on the node port given at start, with a certificate made for 127.0.0.1 at
// start, trusted for the current user only while the stand-in runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Backend.Stub;

public sealed class BackendStub : IAsyncDisposable
{
    private static readonly TimeSpan WatchHold = TimeSpan.FromSeconds(1);

    private readonly WebApplication app;
    private readonly JsonObject data;
    private readonly ConcurrentDictionary<string, JsonObject> accessTokens = new();
    private readonly ConcurrentDictionary<string, JsonObject> configTokens = new();
    private readonly ConcurrentDictionary<JsonObject, ConcurrentDictionary<string, byte>> devices = new();
    private readonly ConcurrentDictionary<string, (string Password, JsonObject Account)> vpnCredentials = new();
    private readonly ConcurrentDictionary<string, Session> sessions = new();
    private readonly X509Certificate2? nodeCertificate;

    private BackendStub(WebApplication app, JsonObject data, X509Certificate2? nodeCertificate)
    {
        this.app = app;
        this.data = data;
        this.nodeCertificate = nodeCertificate;
    }

    public ConcurrentQueue<string> Events { get; } = new();

    public ConcurrentQueue<string> Feedback { get; } = new();

    /// <summary>
    /// The client public keys of the WireGuard sessions ended by a disconnect.
    /// </summary>
    public ConcurrentQueue<string> Disconnected { get; } = new();

    public static async Task<BackendStub> StartAsync(int port, string dataFile, int? nodePort = null)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();
        var certificate = nodePort == null ? null : TrustedLoopbackCertificate();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(o =>
        {
            o.Listen(IPAddress.Loopback, port);
            if (nodePort != null)
                o.Listen(IPAddress.Loopback, nodePort.Value, l => l.UseHttps(certificate!));
        });
        var stub = new BackendStub(builder.Build(), data, certificate);
        stub.Map();
        await stub.app.StartAsync();
        return stub;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.DisposeAsync();
        if (nodeCertificate == null)
            return;
        using var trustedRoots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        trustedRoots.Open(OpenFlags.ReadWrite);
        trustedRoots.Remove(nodeCertificate);
        nodeCertificate.Dispose();
    }

    /// <summary>
    /// A self-signed certificate for 127.0.0.1 (and localhost), added to the current user's trusted
    /// roots; DisposeAsync takes it out again. Its subject is its own, so that no other trusted
    /// root of the same name is taken for its issuer.
    /// </summary>
    private static X509Certificate2 TrustedLoopbackCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN=127.0.0.1, OU=Backend.Stub {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        using var trustedRoots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        trustedRoots.Open(OpenFlags.ReadWrite);
        trustedRoots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        return certificate;
    }

    private IEnumerable<JsonObject> Accounts => List("accounts");

    private IEnumerable<JsonObject> Nodes => List("nodes");

    private void Map()
    {
        app.Use(async (ctx, next) =>
        {
            var id = Guid.NewGuid().ToString("N");
            ctx.Response.Headers["X-Request-Id"] = id;
            ctx.Response.Headers["x-amz-cf-id"] = id;
            await next();
        });

        app.MapPost("/UserAuthorization", (Delegate)Login);
        app.MapGet("/refreshAccessToken", Refresh);
        app.MapGet("/logout", (HttpContext ctx) => accessTokens.TryRemove(Query(ctx, "access_token"), out _) ? Ok() : NotAuthorized());
        app.MapGet("/current", (HttpContext ctx) => WithUser(ctx, a => Ok(UserInfo(a, "subscriber", a["subscriber"]?.DeepClone()))));
        app.MapGet("/remainingTraffic", (HttpContext ctx) => WithUser(ctx, RemainingTraffic));
        app.MapGet("/counters", (HttpContext ctx) => WithUser(ctx, a => Ok(new JsonObject { ["activated_devices"] = DevicesOf(a).Count, ["active_sessions"] = SessionsOf(a) })));
        app.MapGet("/credentials", (HttpContext ctx) => WithUser(ctx, a => Ok(IssueCredentials(a))));
        app.MapGet("/provide", (HttpContext ctx) => WithUser(ctx, a => Provide(ctx, a)));
        app.MapGet("/locations1", (HttpContext ctx) => WithUser(ctx, _ => Locations(Query(ctx, "type"))));
        app.MapPost("/feedback", (HttpContext ctx) => WithUser(ctx, _ => { Feedback.Enqueue(Query(ctx, "message")); return Ok(); }));
        app.MapGet("/remoteConfig", (HttpContext ctx) => WithUser(ctx, _ => Ok(data["remote_config"]?.DeepClone().AsObject())));

        app.MapPost("/wireguard/connect", (Delegate)WireguardConnect);
        app.MapPost("/wireguard/update", async (HttpContext ctx) => { return WithSession(await Body(ctx), s => Ok(new JsonObject { ["ttl"] = Wireguard("ttl") })); });
        app.MapPost("/wireguard/watch", (Delegate)WireguardWatch);
        app.MapPost("/wireguard/disconnect", async (HttpContext ctx) => { return WithSession(await Body(ctx), s => { Disconnected.Enqueue(s.ClientPublicKey); return EndSession(s); }); });

        app.MapPost("/api/report/{topic}", async (HttpContext ctx) => { Events.Enqueue(await new StreamReader(ctx.Request.Body).ReadToEndAsync()); return Ok(); });

        app.MapPost("/configuration/auth", (Delegate)ConfigurationAuth);
        app.MapPost("/configuration/check", (Delegate)ConfigurationCheck);
        app.MapGet("/configuration/config/{name}/{version}", (string name, string version) =>
        {
            var section = Section(name);
            return section != null && Str(section, "version") == version
                ? Results.Text(section["value"]!.ToJsonString(), "application/json")
                : Fail(404, "NOT_FOUND", $"No section {name} version {version}");
        });
    }

    private async Task<IResult> Login(HttpContext ctx)
    {
        var form = await ctx.Request.ReadFormAsync();
        var account = Accounts.FirstOrDefault(a => Str(a, "method") == form["auth_method"] && Str(a, "token") == form["access_token"]);
        if (account == null)
            return Fail(401, "AUTH_FAILED", "Authentication failed");

        var accountDevices = DevicesOf(account);
        var deviceId = form["device_id"].ToString();
        if (!accountDevices.ContainsKey(deviceId) && accountDevices.Count >= (int?)account["devices_limit"])
            return Fail(403, "DEVICES_EXCEED", "Devices limit exceeded");
        accountDevices.TryAdd(deviceId, 0);

        return Ok(UserInfo(account, "access_token", NewToken(accessTokens, account)));
    }

    private IResult Refresh(HttpContext ctx)
    {
        var account = Accounts.FirstOrDefault(a => Str(a, "name") == Query(ctx, "username") && Str(a, "token") == Query(ctx, "password"));
        return account == null
            ? Fail(401, "AUTH_FAILED", "Authentication failed")
            : Ok(new JsonObject { ["access_token"] = NewToken(accessTokens, account) });
    }

    private IResult RemainingTraffic(JsonObject account)
    {
        long limit = (long?)account["traffic_limit"] ?? 0, used = (long?)account["traffic_used"] ?? 0;
        return Ok(new JsonObject
        {
            ["is_unlimited"] = (bool?)account["unlimited"] ?? false,
            ["traffic_start"] = (long?)account["traffic_start"] ?? 0,
            ["traffic_limit"] = limit,
            ["traffic_used"] = used,
            ["traffic_remaining"] = Math.Max(0, limit - used),
        });
    }

    /// <summary>
    /// Hands out the nodes of the asked location (any location when none is asked) that serve the
    /// asked protocol, with new VPN credentials for them.
    /// </summary>
    private IResult Provide(HttpContext ctx, JsonObject account)
    {
        var type = Query(ctx, "type");
        var location = Query(ctx, "fakeServerName");
        var nodes = Nodes.Where(n => Serves(n, type) && (location.Length == 0 || Str(n, "location") == location)).ToList();
        if (nodes.Count == 0)
            return Fail(404, "NOT_FOUND", $"No {type} node in location '{location}'");

        var body = IssueCredentials(account);
        body["protocol"] = type;
        body["client_ip"] = ctx.Connection.RemoteIpAddress?.ToString();
        body["user_country"] = data["user_country"]?.DeepClone();
        body["create_time"] = DateTime.UtcNow;
        body["servers"] = new JsonArray(nodes.Select(n => n.DeepClone()).ToArray());
        var hydraConfig = data["hydra_config"];
        if (hydraConfig != null && Query(ctx, "config_version") != Str(hydraConfig.AsObject(), "version"))
            body["config"] = hydraConfig.DeepClone();
        return Ok(body);
    }

    private IResult Locations(string type)
    {
        var served = List("locations").Where(l => Nodes.Any(n => Str(n, "location") == Str(l, "name") && (type.Length == 0 || Serves(n, type))));
        return Ok(new JsonObject
        {
            ["locations"] = new JsonArray(served.Select(l => l.DeepClone()).ToArray()),
            ["dns"] = data["dns"]?.DeepClone(),
            ["custom_locations"] = data["custom_locations"]?.DeepClone(),
            ["profiles"] = data["profiles"]?.DeepClone(),
        });
    }

    private async Task<IResult> WireguardConnect(HttpContext ctx)
    {
        var body = await Body(ctx);
        if (!vpnCredentials.TryGetValue(Str(body, "username"), out var owner) || owner.Password != Str(body, "password"))
            return Fail(401, "NOT_AUTHORIZED", "Unknown VPN credentials");
        if (SessionsOf(owner.Account) >= ((int?)owner.Account["sessions_limit"] ?? int.MaxValue))
            return Fail(403, "SESSIONS_EXCEED", "Sessions limit exceeded");

        var session = new Session(Guid.NewGuid().ToString("N"), Str(body, "username"), owner.Account,
            (string?)data["wireguard"]?["internal_ip"], Str(body, "client_public_key"));
        sessions[session.Id] = session;
        return Ok(new JsonObject
        {
            ["session_id"] = session.Id,
            ["connect_ip"] = ctx.Connection.LocalIpAddress?.ToString(),
            ["connect_port"] = Wireguard("port"),
            ["internal_ip"] = session.InternalIp,
            ["server_public_key"] = Wireguard("server_public_key"),
            ["ttl"] = Wireguard("ttl"),
        });
    }

    /// <summary>
    /// Long poll: holds the request while the session runs, answering at once when the session
    /// ends or the account has no traffic left.
    /// </summary>
    private async Task<IResult> WireguardWatch(HttpContext ctx)
    {
        var body = await Body(ctx);
        if (!sessions.TryGetValue(Str(body, "session_id"), out var session))
            return Fail(404, "SESSION_NOT_FOUND", "No such session");
        if (TrafficExceeded(session.Account))
            return Fail(403, "TRAFFIC_EXCEED", "Traffic limit exceeded");

        await Task.WhenAny(session.Ended.Task, Task.Delay(WatchHold, ctx.RequestAborted));
        return session.Ended.Task.IsCompleted ? Fail(404, "SESSION_NOT_FOUND", "Session ended") : Ok();
    }

    private IResult EndSession(Session session)
    {
        sessions.TryRemove(session.Id, out _);
        session.Ended.TrySetResult();
        return Ok();
    }

    private async Task<IResult> ConfigurationAuth(HttpContext ctx)
    {
        var body = await Body(ctx);
        if (!accessTokens.TryGetValue(Str(body, "access_token"), out var account))
            return Fail(401, "NOT_AUTHORIZED", "Access token is not valid");
        return Results.Json(new { access_token = NewToken(configTokens, account), expires_in = (int?)data["configuration"]?["token_ttl"] ?? 3600 });
    }

    /// <summary>
    /// Gives the current version and IDs of each asked section; an unknown section gets NotFound.
    /// The values themselves are fetched one by one from configuration/config.
    /// </summary>
    private async Task<IResult> ConfigurationCheck(HttpContext ctx)
    {
        var bearer = ctx.Request.Headers.Authorization.ToString();
        if (!bearer.StartsWith("Bearer ") || !configTokens.ContainsKey(bearer.Substring("Bearer ".Length)))
            return Fail(401, "NOT_AUTHORIZED", "Configuration token is not valid");

        var asked = (await Body(ctx))["sections"]?.AsObject() ?? new JsonObject();
        var sections = asked.Select(pair => Section(pair.Key) is { } section
            ? new JsonObject { ["name"] = pair.Key, ["version"] = section["version"]?.DeepClone(), ["ids"] = section["ids"]?.DeepClone() ?? new JsonArray() }
            : new JsonObject { ["name"] = pair.Key, ["version"] = pair.Value?.DeepClone(), ["error"] = "NotFound" });
        return Ok(new JsonObject
        {
            ["ttl"] = data["configuration"]?["ttl"]?.DeepClone(),
            ["revision"] = data["configuration"]?["revision"]?.DeepClone(),
            ["sections"] = new JsonArray(sections.ToArray<JsonNode>()),
        });
    }

    private IResult WithUser(HttpContext ctx, Func<JsonObject, IResult> action)
        => accessTokens.TryGetValue(Query(ctx, "access_token"), out var account) ? action(account) : NotAuthorized();

    private IResult WithSession(JsonObject body, Func<Session, IResult> action)
        => sessions.TryGetValue(Str(body, "session_id"), out var session)
           && session.UserName == Str(body, "username")
           && vpnCredentials.TryGetValue(session.UserName, out var owner) && owner.Password == Str(body, "password")
            ? action(session)
            : Fail(404, "SESSION_NOT_FOUND", "No such session");

    private JsonObject UserInfo(JsonObject account, string extraName, JsonNode? extra) => new()
    {
        ["user_id"] = account["user_id"]?.DeepClone(),
        ["name"] = account["name"]?.DeepClone(),
        ["carrier_id"] = data["carrier"]?["id"]?.DeepClone(),
        ["carrier_name"] = data["carrier"]?["name"]?.DeepClone(),
        ["devices_limit"] = account["devices_limit"]?.DeepClone(),
        ["sessions_limit"] = account["sessions_limit"]?.DeepClone(),
        ["activated_devices"] = DevicesOf(account).Count,
        ["active_sessions"] = SessionsOf(account),
        [extraName] = extra,
    };

    private JsonObject IssueCredentials(JsonObject account)
    {
        var userName = "vpn-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var password = Guid.NewGuid().ToString("N");
        vpnCredentials[userName] = (password, account);
        return new JsonObject { ["username"] = userName, ["password"] = password, ["expire_time"] = DateTime.UtcNow.AddDays(1) };
    }

    private ConcurrentDictionary<string, byte> DevicesOf(JsonObject account) => devices.GetOrAdd(account, _ => new());

    private int SessionsOf(JsonObject account) => sessions.Values.Count(s => s.Account == account);

    private static bool TrafficExceeded(JsonObject account)
        => !((bool?)account["unlimited"] ?? false) && (long?)account["traffic_limit"] is > 0 and var limit && ((long?)account["traffic_used"] ?? 0) >= limit;

    private static bool Serves(JsonObject node, string type)
        => node["protocols"]?.AsArray().Any(p => (string?)p == type) == true;

    private JsonObject? Section(string name)
        => data["configuration"]?["sections"]?.AsArray().OfType<JsonObject>().FirstOrDefault(s => Str(s, "name") == name);

    private JsonNode? Wireguard(string name) => data["wireguard"]?[name]?.DeepClone();

    private IEnumerable<JsonObject> List(string name) => data[name]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

    private static string NewToken(ConcurrentDictionary<string, JsonObject> tokens, JsonObject account)
    {
        var token = Guid.NewGuid().ToString("N");
        tokens[token] = account;
        return token;
    }

    private static async Task<JsonObject> Body(HttpContext ctx)
        => (await JsonNode.ParseAsync(ctx.Request.Body))?.AsObject() ?? new JsonObject();

    private static string Query(HttpContext ctx, string name) => ctx.Request.Query[name].ToString();

    private static string Str(JsonObject o, string name) => o[name]?.ToString() ?? string.Empty;

    private static IResult Ok(JsonObject? body = null)
    {
        body ??= new JsonObject();
        body["result"] = "OK";
        return Results.Text(body.ToJsonString(), "application/json");
    }

    private static IResult NotAuthorized() => Fail(401, "NOT_AUTHORIZED", "Access token is not valid");

    private static IResult Fail(int status, string result, string error)
        => Results.Text(new JsonObject { ["result"] = result, ["error"] = error }.ToJsonString(), "application/json", statusCode: status);

    private sealed record Session(string Id, string UserName, JsonObject Account, string? InternalIp, string ClientPublicKey)
    {
        public TaskCompletionSource Ended { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
