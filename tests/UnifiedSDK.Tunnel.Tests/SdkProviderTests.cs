using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class SdkProviderTests
{
    /// <summary>
    /// After Deinitialize (as the service's stop does it) the SDK is set up again as Initialize
    /// does past its code-signing check, on a new host.
    /// </summary>
    [Fact]
    public async Task TheSdkIsSetUpAgainAfterDeinitialize()
    {
        await using (await SdkSetup.InitializeAsync())
        {
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
            SdkProvider.Deinitialize();
        }

        await using var backend = await SdkSetup.InitializeAsync();
        Assert.True(SdkProvider.Firewall.Enabled);
        typeof(SdkProvider).GetProperty("IsInitialized")!.SetValue(null, false);
    }
}
