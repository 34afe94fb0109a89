/*
 * Runs the service's command pipe server in this process, with a container built by hand, and
 * drives it through the client in JSON. There is no tunnel, so each speed limit is answered with a
 * message saying that the tunnel is not connected. The test joins the SdkProvider collection
 * because it initializes that shared provider.
 */
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Service.Model;
using UnifiedSDK.Service.Model.RPC;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Tests;
using Xunit;
using PipeOptions = UnifiedSDK.Core.RPC.PipeOptions;

namespace UnifiedSDK.Service.Tests;

[Collection("SdkProvider")]
public class ThrottlingControllerTests
{
    /// <summary>
    /// The service's command pipe, controllers and engine in this process (SdkProvider initialized
    /// behind its code-signing check, no tunnel), driven by the client in JSON: each listed speed
    /// limit runs once and is answered in its list.
    /// </summary>
    [Fact]
    public async Task EachListedSpeedLimitIsAnsweredInItsList()
    {
        // A fresh temporary folder as the common data path keeps this test's files apart from
        // other runs.
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        await using var backend = await SdkSetup.InitializeAsync();
        // Registers only the services that PipeServer and the controllers need, and
        // RegisterControllers then adds the controllers themselves.
        var services = new ServiceCollection().AddLogging().AddSingleton(new ServiceConfiguration()).AddSingleton<ControllerProvider>()
            .AddSingleton<PipeClientSecurityValidator>().AddTransient<PipeServer>().AddTransient<ControllerMethodsProvider>().AddTransient<MethodProvider>();
        using var pipeServer = ControllerProvider.RegisterControllers(services).BuildServiceProvider().GetRequiredService<PipeServer>();
        var commandPipe = "Cmd" + Guid.NewGuid().ToString("N");
        pipeServer.Start(commandPipe);
        // The event pipe name is new and nothing serves it.
        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(commandPipe, "Evt" + Guid.NewGuid().ToString("N")), MessageFormat.JSON);

        var reply = sdk.ConfigureThrottling(new ThrottlingRequest
        {
            SetSpeedLimit = [new SetSpeedLimitRequest { SpeedLimitId = 1, DownloadSpeed = 1000, UploadSpeed = 500 }, new SetSpeedLimitRequest { SpeedLimitId = 2, DownloadSpeed = 2000, UploadSpeed = 1000 }],
        });

        // Two requests get two answers in the same order, each refused because no tunnel is
        // connected.
        Assert.Equal(["Tunnel is not connected.", "Tunnel is not connected."], reply.SetSpeedLimit.Select(r => r.Message));
        // Leaves SdkProvider uninitialized for the next test in the collection.
        InProcessService.Deinitialize();
    }
}
