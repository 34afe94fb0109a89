using Xunit;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Service.Tests;

public class ConfigurationControllerTests(ServiceHost host) : IClassFixture<ServiceHost>
{
    /// <summary>
    /// The client library has no Configuration call, so the request is written as the service reads it.
    /// </summary>
    [Fact]
    public async Task FetchConfigs_AnswersInTheConfigurationSection()
    {
        using var client = new PipeClient(host.CommandPipe, 3000, 3000);
        client.Connect(3000);
        client.Write("""{"Configuration":{"FetchConfigs":{"AccessToken":"token","ConfigNames":["sdk_config"]}}}""");

        var reply = JsonHelper.DeserializeObject<RootResponse>(await client.ReadAsync(null, 3000));
        Assert.Null(reply.Error);
        Assert.Equal(ResponseResult.ServiceNotInitialized, reply.Configuration.FetchConfigs.Result);
    }
}
