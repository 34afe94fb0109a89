/*
 * Sends a login and a credentials request through the service shared in this process, then waits
 * for the events the service tracks to reach the reporting endpoint of the backend stub.
 */
using Backend.Stub;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Tests;
using Xunit;

namespace UnifiedSDK.Service.Tests;

[Collection("SdkProvider")]
public class ReportingTests(InProcessService service)
{
    /// <summary>
    /// With the data's sdk_config pointing reporting at the backend stand-in, the events the service
    /// tracks for a login and a credentials request reach the stand-in's reporting endpoint.
    /// </summary>
    [Fact]
    public async Task TrackedEventsReachTheReportingEndpointOfSdkConfig()
    {
        var port = SdkSetup.FreePort();
        var data = Path.GetTempFileName();
        // Rewrites the fixed host and port in the data to the free port, so that the reporting
        // address in sdk_config reaches this stub.
        File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "backend-data.json")).Replace("127.0.0.1:5080", $"127.0.0.1:{port}"));
        await using var backend = await BackendStub.StartAsync(port, data);
        using var sdk = service.CreateSdk();
        service.Initialize(sdk, new Uri($"http://127.0.0.1:{port}/"));
        var login = sdk.Login(new LoginRequest { Method = "anonymous", Token = "bob-device" });

        var credentials = sdk.GetCredentials(new GetCredentialsRequest { AccessToken = login.AccessToken, Protocol = Protocol.ChameleonAutomatic, VpnNode = new OptimalLocationNode() });

        Assert.Equal(ResponseResult.Ok, credentials.Result);
        // Reporting happens after the call returns, so the test polls every 100 ms for up to 10 s
        // for a body that contains an "event" key.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!backend.Events.Any(e => e.Contains("\"event\"")) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }
        Assert.Contains(backend.Events, e => e.Contains("\"event\""));
        // Leaves SdkProvider uninitialized with NetFilter off, as the next test in the collection
        // expects.
        InProcessService.Deinitialize();
    }
}
