using System.Net;
using Backend.UserApi.Model.Users;
using Backend.UserApi.Parameters;
using UnifiedSDK.ServiceDiscovery;
using Xunit;

namespace Backend.UserApi.Tests;

[Collection("stub")]
public class ConfigurationDistributionTests
{
    private static readonly ServiceDiscoveryOperationContext Context = new(new Version(1, 0, 0), new Version(2, 0, 0), "sample_carrier", "device-1");

    private readonly StubFixture stub;
    private readonly UnifiedConfigurationDistributionApi api = new();
    private readonly List<string> events = new();
    private readonly List<OperationInvokedEventArgs> invoked = new();

    public ConfigurationDistributionTests(StubFixture stub)
    {
        this.stub = stub;
        api.OperationStarted += (_, e) => events.Add("started " + e.OperationName);
        api.OperationInvoked += (_, e) => { events.Add("invoked " + e.OperationName); invoked.Add(e); };
        api.OperationEnded += (_, e) => events.Add("ended " + e.OperationName + (e.Exception == null ? "" : " with error"));
    }

    private async Task<string> ConfigurationTokenAsync(Guid attemptID)
    {
        var login = await stub.NewService().LoginAsync(new LoginParams("sample_carrier", "device-2", AuthenticationMethod.Parse("anonymous"), "bob-device"));
        return (await api.Authenticate(stub.BaseUri, login.AccessToken, attemptID, default)).AccessToken;
    }

    [Fact]
    public async Task Authenticate_CheckForChanges_GetConfig_WithOperationEvents()
    {
        var attemptID = Guid.NewGuid();
        var token = await ConfigurationTokenAsync(attemptID);

        var versions = await api.CheckForConfigChanges(stub.BaseUri, token,
            new[] { new SectionKey("sdk_config", "1"), new SectionKey("unknown", "1") },
            new Dictionary<string, object> { ["app_version"] = "2.0.0" }, default, Context);
        Assert.Equal(300, versions.TtlSeconds);
        var changed = versions.Items[0];
        Assert.Equal(("2", ConfigurationSectionError.None), (changed.Version, changed.Error));
        Assert.Equal(ConfigurationSectionError.VersionNotFound, versions.Items[1].Error);

        Assert.Contains("\"reconnect\":true", await api.GetConfig(stub.BaseUri, changed, default, Context));

        Assert.Equal(new[] { "started GetToken", "invoked GetToken", "ended GetToken", "started CheckForConfigChanges", "invoked CheckForConfigChanges",
            "ended CheckForConfigChanges", "started GetConfig", "invoked GetConfig", "ended GetConfig" }, events);
        Assert.Equal(attemptID, invoked[0].Tag);
        Assert.Equal(HttpStatusCode.OK, invoked[1].StatusCode);
        Assert.True(invoked[1].Metadata!.Properties.ContainsKey(ResponseMetadataPropertyKeys.ApiRequestID));
    }

    [Fact]
    public async Task QuerySections_GivesEachSectionValue()
    {
        IUnifiedConfigurationDistributionApi sections = api;
        var token = await ConfigurationTokenAsync(Guid.NewGuid());

        var result = await sections.QuerySectionsAsync(stub.BaseUri, new[] { new SectionKey("sdk_application", "") }, token, new Dictionary<string, object>(), default);

        Assert.Equal("r1", result.Revision);
        Assert.Contains("fireshield", Assert.Single(result.Sections).Value);
    }

    [Fact]
    public async Task UnknownToken_FailsWithTheHttpStatus()
    {
        var error = await Assert.ThrowsAsync<ServiceDiscoveryWebException>(() =>
            api.CheckForConfigChanges(stub.BaseUri, "not-a-token", new[] { new SectionKey("sdk_config", "1") }, new Dictionary<string, object>(), default));

        Assert.Equal(HttpStatusCode.Unauthorized, error.HttpStatusCode);
        Assert.Equal("ended CheckForConfigChanges with error", events.Last());
        Assert.Equal(error.Message, invoked.Single().Metadata!.Properties[ResponseMetadataPropertyKeys.Details]);
    }
}
