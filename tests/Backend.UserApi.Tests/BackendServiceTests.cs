using System.Net;
using System.Net.Http;
using Backend.UserApi.Attributes;
using Backend.UserApi.Mappers;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Exceptions;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Model.Users;
using Backend.UserApi.Parameters;
using Backend.UserApi.Proxies;
using Xunit;

namespace Backend.UserApi.Tests;

/// <summary>
/// The collection name ties this class to the StubCollection fixture, so xUnit builds one
/// StubFixture for the whole collection instead of one per test.
/// </summary>
[Collection("stub")]
public class BackendServiceTests
{
    private readonly StubFixture stub;
    private readonly BackendService service;

    public BackendServiceTests(StubFixture stub)
    {
        this.stub = stub;
        service = stub.NewService();
    }

    private async Task<string> LoginAsync()
    {
        // Logs in with the firebase method as device-1. The login error is passed as the assertion
        // message, so a failed login shows the backend's reason.
        var login = await service.LoginAsync(new LoginParams("sample_carrier", "device-1", AuthenticationMethod.Parse("firebase"), "alice-password"));
        Assert.True(login.RequestSucceeded, login.Error);
        return login.AccessToken;
    }

    [Fact]
    public async Task Login_CurrentUser_Logout()
    {
        var token = await LoginAsync();

        var current = await service.CurrentAsync(new CurrentParams(token));
        Assert.Equal(1001, current.UserId);
        Assert.Equal("alice@example.org", current.Subscriber.Social.Firebase.Email);

        Assert.Equal(ResponseResult.Ok, (await service.LogoutAsync(new LogoutParams(token))).Result);
        Assert.Equal(ResponseResult.NotAuthorized, (await service.CurrentAsync(new CurrentParams(token))).Result);
    }

    [Fact]
    public async Task RefreshToken_GivesAWorkingToken()
    {
        // Verify is called on the static proxy with a user name and password and no login first.
        // The token it returns must still be accepted by CurrentAsync.
        var verify = await BackendServiceProxy.VerifyAsync(new VerifyParams("alice", "alice-password"), default);

        Assert.True((await service.CurrentAsync(new CurrentParams(verify.AccessToken))).RequestSucceeded);
    }

    [Fact]
    public async Task RemainingTrafficAndCounters()
    {
        var token = await LoginAsync();

        var traffic = await service.RemainingTrafficAsync(new RemainingTrafficParams(token));
        // Written as 10737418240 - 1073741824 (10 GiB minus 1 GiB), so the expected 9663676416 can
        // be read at a glance.
        Assert.Equal(10737418240 - 1073741824, traffic.TrafficRemaining);
        Assert.False(traffic.IsUnlimited);
        Assert.True((await BackendServiceProxy.CountersAsync(new CountersParams(token), default)).ActivatedDevices >= 1);
    }

    [Fact]
    public async Task Credentials_GiveVpnUserName()
    {
        var credentials = await BackendServiceProxy.CredentialsAsync(new CredentialsParams(await LoginAsync(), ProtocolType.Wireguard), default);

        Assert.StartsWith("vpn-", credentials.UserName);
        Assert.NotEmpty(credentials.Password);
    }

    [Fact]
    public async Task Provide_GivesANodeOfTheAskedLocation_QueryFromParamNames()
    {
        // GeoProvideParams adds the attributed debug_geoip_country property, and its base
        // constructor receives cert true, SDK version "1.2.3" and config version "6".
        var parameters = new GeoProvideParams(new VpnCustomLocation("de", null, false), await LoginAsync(), ProtocolType.Wireguard);

        var provide = await service.ProvideAsync(parameters);

        Assert.True(provide.RequestSucceeded, provide.Error);
        Assert.Equal("Frankfurt", Assert.Single(provide.ProvidedServers).Labels.City);
        Assert.Equal("wireguard", provide.ProtocolType.Type);
        Assert.Equal("7", provide.Config.Version);
        // The query checks use substring matches, so the order of the keys does not matter. The
        // keys come from the parameter names: cert=True is the bool's ToString, fakeServerName=de
        // comes from the location, and debug_geoip_country=DE comes from the ParamName attribute
        // on the subclass property.
        var query = provide.Metadata.RequestUri.Query;
        foreach (var pair in new[] { "type=wireguard", "cert=True", "sdk_version=1.2.3", "config_version=6", "debug_geoip_country=DE", "fakeServerName=de" })
            Assert.Contains(pair, query);
    }

    [Fact]
    public async Task Locations_ListThoseServingTheProtocol()
    {
        // Only the "us" location is listed for HydraTcp, and only one DNS server entry, named
        // "default", is returned.
        var locations = await service.LocationsAsync(new LocationsParams(await LoginAsync(), ProtocolType.HydraTcp, "1.2.3", "4.5.6"));

        Assert.Equal("us", Assert.Single(locations.Locations).Name);
        Assert.Equal("default", Assert.Single(locations.DnsServers).Name);
    }

    [Fact]
    public async Task Feedback_And_RemoteConfig()
    {
        var token = await LoginAsync();

        Assert.True((await BackendServiceProxy.FeedbackAsync(new FeedbackParams(token, "works well", null), default)).RequestSucceeded);
        Assert.Contains("works well", stub.Stub.Feedback);
        var config = await service.RemoteConfigAsync(new RemoteConfigParams(token, "sample_carrier"));
        Assert.Equal("{}", config.PatchData);
        Assert.Equal("support@example.org", Assert.Single(config.SupportEmails));
    }

    [Fact]
    public async Task Wireguard_ConnectUpdateWatchDisconnect()
    {
        var token = await LoginAsync();
        // The user name and password that provide returns are the ones the WireGuard calls below
        // authenticate with.
        var provide = await service.ProvideAsync(new ProvideParams(new OptimalLocationNode(), token, false, ProtocolType.Wireguard, "1", "1"));

        var connect = await service.WireguardConnectAsync(new WireguardConnectParams(stub.BaseUri, token, provide.UserName, provide.Password, "client-key", null));
        Assert.True(connect.RequestSucceeded, connect.Error);
        Assert.Equal(51820, connect.ConnectPort);
        var session = new WireguardSessionParams(stub.BaseUri, token, provide.UserName, provide.Password, connect.SessionId);
        // The session id from the connect call identifies the session for the update, watch and
        // disconnect calls. The update reports a TTL of 600.
        Assert.Equal(600, (await service.WireguardUpdateAsync(session)).TTL);
        Assert.Equal(ResponseResult.Ok, (await service.WireguardWatchAsync(new WireguardWatchParams(stub.BaseUri, connect.SessionId))).Result);

        Assert.True(await service.WireguardDisconnectAsync(session));
        // After the disconnect, watching the same session id reports SessionNotFound instead of
        // Ok.
        Assert.Equal(ResponseResult.SessionNotFound, (await service.WireguardWatchAsync(new WireguardWatchParams(stub.BaseUri, connect.SessionId))).Result);
    }

    [Fact]
    public async Task ReportingEvent_IsPosted()
    {
        var sent = await service.SendReportingEvent(new ReportingParams("e1", new Uri(stub.BaseUri, "/api/report/hydra_kit"), new StringContent("{\"event\":\"connect\"}")));

        Assert.True(sent);
        Assert.Contains("{\"event\":\"connect\"}", stub.Stub.Events);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void InternetCheck_PassesWhenAPublicHostResolves(bool publicHostResolves, bool throws)
    {
        stub.NewService(hosts: publicHostResolves ? new[] { ("www.bing.com", "127.0.0.1") } : Array.Empty<(string, string)>());

        var exception = Record.Exception(HttpClientManager.CheckInternetConnection);

        Assert.Equal(throws, exception != null);
    }

    [Fact]
    public async Task BlockedBaseAddress_RotatesToTheNextBackendAddress_WithPinnedIp()
    {
        var primary = new Uri($"http://primary.test:{stub.Port}/");
        var service = stub.NewService(primary, new[] { new Uri($"http://reserve.test:{stub.Port}/") },
            ("primary.test", "127.0.0.2"), ("reserve.test", "127.0.0.1"));
        // NewService switches the custom handler off, and this test turns it back on.
        service.UseCustomHttpClientHandler = true;

        var login = await service.LoginAsync(new LoginParams("sample_carrier", "device-1", AuthenticationMethod.Parse("firebase"), "alice-password"));

        Assert.True(login.RequestSucceeded, login.Error);
        // The login must succeed, and afterwards the reported current backend address must still
        // be the primary URI.
        Assert.Equal(primary, service.GetCurrentBackendAddress());
    }

    [Fact]
    public async Task BackendErrors_BecomeResults()
    {
        // A wrong password does not throw. It comes back as an AuthFailed result that carries the
        // backend's error text.
        var wrongPassword = await service.LoginAsync(new LoginParams("sample_carrier", "d", AuthenticationMethod.Parse("firebase"), "wrong"));
        Assert.Equal(ResponseResult.AuthFailed, wrongPassword.Result);
        Assert.False(wrongPassword.RequestSucceeded);
        Assert.Equal("Authentication failed", wrongPassword.Error);

        // Asking for the "fr" location gives NotFound instead of a node.
        var noNode = await service.ProvideAsync(new ProvideParams(new VpnCustomLocation("fr", null, false), await LoginAsync(), false, ProtocolType.Wireguard, "1", "1"));
        Assert.Equal(ResponseResult.NotFound, noNode.Result);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UnreachableBackend_IsNotResponding(bool useCustomHandler)
    {
        // FreePort binds port 0 and releases it at once, so nothing listens on the port and the
        // request fails to connect.
        var closed = new Uri($"http://closed.test:{StubFixture.FreePort()}/");
        var service = stub.NewService(closed, null, ("closed.test", "127.0.0.1"));
        service.UseCustomHttpClientHandler = useCustomHandler;

        // With either handler setting, the failed connection becomes a NotResponding result that
        // keeps the HttpRequestException.
        var current = await service.CurrentAsync(new CurrentParams("t"));

        Assert.Equal(ResponseResult.NotResponding, current.Result);
        Assert.IsType<HttpRequestException>(current.Exception);
    }

    [Theory]
    [InlineData("traffic_exceed", HttpStatusCode.OK, ResponseResult.TrafficExceed)]
    [InlineData("SOMETHING_NEW", HttpStatusCode.OK, ResponseResult.Error)]
    [InlineData(null, HttpStatusCode.ServiceUnavailable, ResponseResult.ServerUnavailable)]
    public void ResultCode_MapsToResponseResult(string? raw, HttpStatusCode status, ResponseResult expected)
    {
        // Shows three ways a result is chosen: a known result string maps to its value, an unknown
        // string falls back to Error, and a null string with status 503 maps to ServerUnavailable.
        // The null-forgiving operator is what lets null be passed.
        Assert.Equal(expected, ResponseMapper<Responses.LoginResponse>.ParseResult(raw!, status));
    }

    [Theory]
    [InlineData("ftp://backend.test/", "Only http and https schemes are acceptable. The scheme in provided URI is ftp")]
    [InlineData("relative/path", "The URI provided is not an absolute URI.")]
    public void InvalidBackendAddress_IsRejected(string uri, string message)
    {
        // ValidateUri throws one UriValidationException for the first bad URI, and its message
        // names the rejected scheme.
        var single = Assert.Throws<UriValidationException>(() => HttpClientManager.ValidateUri(new Uri(uri, UriKind.RelativeOrAbsolute)));
        Assert.Equal(message, single.Message);

        // UpdateReserveBackendAddresses checks every address and throws one aggregate exception
        // for all of them. The tested URI and the mailto URI are both invalid, which gives two
        // inner exceptions.
        var all = Assert.Throws<AggregateUriValidationException>(() => service.UpdateReserveBackendAddresses(new[] { new Uri(uri, UriKind.RelativeOrAbsolute), new Uri("mailto:x@y.z") }));
        Assert.Equal(2, all.InnerExceptions.Count);
    }

    private sealed class GeoProvideParams : ProvideParams
    {
        public GeoProvideParams(VpnNode node, string token, ProtocolType protocol)
            : base(node, token, true, protocol, "1.2.3", "4.5.6", "6")
        {
        }

        [ParamName("debug_geoip_country")]
        public string Country => "DE";
    }
}
