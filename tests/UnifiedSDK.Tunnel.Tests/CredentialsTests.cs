/*
 * Checks BackendProvider's credentials requests against a backend stub started on a free port from
 * backend-data.json, and the conversion of a current-user answer that has no subscriber. The
 * credentials test points BackendProvider at the stub and sets SdkProvider's private carrier id,
 * device id and initialized flag by reflection before the calls. It clears them again in finally,
 * so later tests see SdkProvider uninitialized.
 */
using System.Reflection;
using Backend.Stub;
using Backend.UserApi.Responses;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Extensions;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class CredentialsTests
{
    /// <summary>
    /// Vpn.GetCredentials hands the request to BackendProvider once SdkProvider is initialized; the test
    /// sets what Initialize sets after its code-signing check, which cannot pass here.
    /// </summary>
    [Fact]
    public async Task ChameleonTcpGetsCredentialsOfTheHydraTcpNodes()
    {
        int port = SdkSetup.FreePort();
        await using var stub = await BackendStub.StartAsync(port, Path.Combine(AppContext.BaseDirectory, "backend-data.json"));
        // A fresh temporary folder keeps files from earlier tests out of this one.
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        SdkProvider.BackendProvider.Initialize(new Uri($"http://127.0.0.1:{port}/"));
        SetInitialized("sample_carrier", "device-1", true);
        try
        {
            var login = SdkProvider.BackendProvider.Login(new LoginRequest { Method = "firebase", Token = "alice-password" });
            var response = SdkProvider.BackendProvider.GetCredentials(
                new GetCredentialsRequest { AccessToken = login.AccessToken, Protocol = Protocol.ChameleonTcp, VpnNode = new OptimalLocationNode() }, "1.0");

            // A ChameleonTcp request is answered with HydraTcp credentials listing exactly one
            // server, us-1. Assert.Single fails if the stub returns more than one.
            Assert.Equal(Protocol.HydraTcp, response.Credentials.Protocol);
            Assert.Equal("us-1", Assert.Single(response.Credentials.Servers).Name);

            // Hydra is Hydra over dtls, which the backend names hydra.
            var hydra = SdkProvider.BackendProvider.GetCredentials(
                new GetCredentialsRequest { AccessToken = login.AccessToken, Protocol = Protocol.Hydra, VpnNode = new OptimalLocationNode() }, "1.0");
            Assert.Equal(Protocol.Hydra, hydra.Credentials.Protocol);
        }
        finally
        {
            SetInitialized(null, null, false);
        }
    }

    [Fact]
    public void CurrentUserAnswerWithoutSubscriberConvertsWithNone()
    {
        Assert.Null(new CurrentResponse().ToCore().Subscriber);
    }

    /// <summary>
    /// carrierId and deviceId are read as private static fields, while IsInitialized is set through
    /// its property with a null target, as it is static.
    /// </summary>
    private static void SetInitialized(string? carrierId, string? deviceId, bool initialized)
    {
        typeof(SdkProvider).GetField("carrierId", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, carrierId);
        typeof(SdkProvider).GetField("deviceId", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, deviceId);
        typeof(SdkProvider).GetProperty(nameof(SdkProvider.IsInitialized))!.SetValue(null, initialized);
    }
}
