/*
 * Checks the remote configuration fetch end to end: a fresh data path, SDK initialization against
 * a local backend, a login, and then FetchConfigsAsync for two named sections.
 */
using UnifiedSDK.Core.Model.Configuration;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Configuration;
using UnifiedSDK.Core.RPC.Vpn;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class ConfigurationFetchTests
{
    /// <summary>
    /// Remote configuration as the service's Configuration.FetchConfigs asks for it, signed in at the
    /// backend stand-in: two sections of its configuration data, each with its content.
    /// </summary>
    [Fact]
    public async Task FetchConfigsAnswersTheContentOfEachRequestedSection()
    {
        // A new temporary directory for each run, so no data saved earlier is read back.
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        await using var backend = await SdkSetup.InitializeAsync();
        var login = await SdkProvider.BackendProvider.LoginAsync(new LoginRequest { Method = "firebase", Token = "alice-password" });

        var response = await SdkProvider.ConfigurationProvider.FetchConfigsAsync(
            new FetchConfigsRequest { AccessToken = login.AccessToken, ConfigNames = ["sdk_config", "sdk_application"], Parameters = [] });

        Assert.Equal(ResponseResult.Ok, response.Result);
        // Names are compared as a sequence, so the answers must come back in the order of
        // ConfigNames.
        Assert.Equal([("sdk_config", ConfigErrorCode.None), ("sdk_application", ConfigErrorCode.None)], response.Configs.Select(c => (c.Name, c.ErrorCode)));
        Assert.Contains("\"reconnect\":true", response.Configs[0].Value);
        Assert.Contains("\"fireshield\"", response.Configs[1].Value);
        SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        // IsInitialized is cleared through reflection, so SdkProvider is no longer marked
        // initialized once this test ends.
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }
}
