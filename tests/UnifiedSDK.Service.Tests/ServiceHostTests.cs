/*
 * Runs the service as a separate process on unique pipe names and checks its command and event
 * pipes from outside. ServiceHost is a class fixture, so the tests of ServiceHostTests share one
 * process, which is started in the constructor and killed in Dispose. State that a test changes
 * through the service, such as the log level, stays changed for the tests that come after it.
 */
using Xunit;
using System.Diagnostics;
using System.Text;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Service.Model;

namespace UnifiedSDK.Service.Tests;

/// <summary>
/// The service configured with -configure and started with -run on unique pipe names.
/// </summary>
public sealed class ServiceHost : IDisposable
{
    public readonly string DataDir = Directory.CreateTempSubdirectory("svc").FullName;
    public readonly string CommandPipe = "Cmd" + Guid.NewGuid().ToString("N");
    public readonly string EventPipe = "Evt" + Guid.NewGuid().ToString("N");
    private readonly Process process;

    public ServiceHost()
    {
        // -configure only writes the configuration file and exits, which is why its exit code is
        // checked.
        var configure = ServiceProgram.Run("-configure", ConfigFile, "-d", DataDir, "-ll", "Debug", "-c", CommandPipe, "-e", EventPipe);
        Assert.Equal(0, configure.ExitCode);
        // -run keeps running, so Start returns at once and WaitUntilAnswering blocks until the
        // command pipe answers.
        process = ServiceProgram.Start(new StringBuilder(), "-run", ConfigFile);
        ServiceProgram.WaitUntilAnswering(CommandPipe, EventPipe);
    }

    public string ConfigFile => Path.Combine(DataDir, "UnifiedSDK.config");

    public SDK CreateSdk() => new(PipeOptions.CreateWithFixedNaming(CommandPipe, EventPipe), false);

    public void Dispose()
    {
        // Kills the whole process tree, not just the service process.
        process.Kill(true);
        process.Dispose();
    }
}

public class ServiceHostTests(ServiceHost host) : IClassFixture<ServiceHost>
{
    [Fact]
    public void Configure_WritesTheEncryptedConfigurationThatRunServes()
    {
        // Load reads the file back into its settings, while the raw text checked below does not
        // show the pipe name.
        var configuration = ServiceConfigurationStorageAccessor.Load(host.ConfigFile);

        Assert.Equal(LogLevel.Debug, configuration.LogLevel);
        Assert.Equal(host.CommandPipe, configuration.CommandPipeName);
        Assert.DoesNotContain(host.CommandPipe, File.ReadAllText(host.ConfigFile));
    }

    [Fact]
    public void SdkSettings_LogLevelIsReadAndConfigured()
    {
        using var sdk = host.CreateSdk();

        Assert.Equal(LogLevel.Debug, sdk.GetCurrentLogLevel().LogLevel);
        // The new level is read back through the same running service.
        Assert.Equal(ResponseResult.Ok, sdk.ConfigureLogLevel(LogLevel.Warning).Result);
        Assert.Equal(LogLevel.Warning, sdk.GetCurrentLogLevel().LogLevel);
    }

    [Fact]
    public void Vpn_BeforeInitialize_AnswersNotInitialized()
    {
        using var sdk = host.CreateSdk();

        // Before Initialize, a Vpn call comes back as a ServiceNotInitialized result, not as an
        // exception.
        Assert.Equal(ResponseResult.ServiceNotInitialized, sdk.GetConnectionState().Result);
    }

    [Fact]
    public void UnknownProcedure_AnswersTheError()
    {
        using var sdk = host.CreateSdk();

        // An unknown procedure comes back as a root error, which the client raises as SdkException
        // with the service's full message.
        var e = Assert.Throws<SdkException>(() => sdk.StartVpnSession(new StartVpnSessionRequest()));
        Assert.Equal(ResponseResult.NotSupported, e.Response.Error.Result);
        Assert.Equal("Unknown procedure Vpn.StartVpnSession.", e.Message);
    }

    [Fact]
    public async Task EventPipe_AnswersTheHandshake()
    {
        using var client = new PipeClient(host.EventPipe, 3000, 3000);
        client.Connect(3000);
        // The event pipe is opened with a raw "Handshake" message and no SDK, and the reply is an
        // EventResponse.
        client.WriteMessage("Handshake");

        var reply = JsonHelper.DeserializeObject<EventResponse>(await client.ReadAsync(null, 3000));
        Assert.Equal(ResponseResult.Ok, reply.Handshake.Result);
    }
}
