using Backend.Stub;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Tests;
using Xunit;

namespace UnifiedSDK.Service.Tests;

[Collection("SdkProvider")]
public class ApplicationConfigTests(InProcessService service)
{
    /// <summary>
    /// Vpn.GetApplicationConfig through the service answers the backend stand-in's sdk_application
    /// section, read from the configuration server the first time and from the cache the second.
    /// </summary>
    [Fact]
    public async Task GetApplicationConfig_AnswersTheServedSectionTwice()
    {
        var port = SdkSetup.FreePort();
        await using var backend = await BackendStub.StartAsync(port, Path.Combine(AppContext.BaseDirectory, "backend-data.json"));
        using var sdk = service.CreateSdk();
        service.Initialize(sdk, new Uri($"http://127.0.0.1:{port}/"));
        var login = sdk.Login(new LoginRequest { Method = "firebase", Token = "alice-password" });

        var first = sdk.GetApplicationConfig(new GetApplicationConfigRequest { AccessToken = login.AccessToken });
        var second = sdk.GetApplicationConfig(new GetApplicationConfigRequest { AccessToken = login.AccessToken });

        Assert.Equal(ResponseResult.Ok, first.Result);
        Assert.Contains("\"fireshield\"", first.ConfigData);
        Assert.Equal(first.ConfigData, second.ConfigData);
        InProcessService.Deinitialize();
    }
}
