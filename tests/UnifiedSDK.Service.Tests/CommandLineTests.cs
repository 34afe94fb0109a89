/*
 * Runs the built service executable with command-line options and checks its exit code and output.
 * The install test goes through the sc.exe and net stubs, whose registrations live in
 * ServiceProgram.ScmDir. The last test checks that a client outside the allowed directories is
 * refused.
 */
using Xunit;
using System.Text;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Service.Tests;

public class CommandLineTests
{
    [Theory]
    [InlineData("One of the following options needs to be specified: -install, -uninstall, -configure, -run.", "-d", "x")]
    [InlineData("Unknown command line option: -x", "-x")]
    public void BadCommandLine_ExitsWithOneAndTheMessage(string message, params string[] args)
    {
        var (exitCode, output) = ServiceProgram.Run(args);

        Assert.Equal(1, exitCode);
        Assert.Contains("Invalid command line configuration: " + message, output);
    }

    [Fact]
    public void Help_PrintsTheOptions()
    {
        var (exitCode, output) = ServiceProgram.Run("-?");

        Assert.Equal(0, exitCode);
        Assert.Contains("--InstallService, -install, -i", output);
    }

    [Fact]
    public void Install_StartsTheServiceThroughTheStandIns_UninstallStopsAndRemovesIt()
    {
        // The data directory, service name and pipe names are all unique, so this service cannot
        // clash with other hosts running in the same test run.
        var dataDir = Directory.CreateTempSubdirectory("svc").FullName;
        var name = "UnifiedSDKTest" + Guid.NewGuid().ToString("N");
        var commandPipe = "Cmd" + Guid.NewGuid().ToString("N");
        var eventPipe = "Evt" + Guid.NewGuid().ToString("N");

        // Installing also starts the service through the stubs, and the stub registrations go into
        // ScmDir.
        Assert.Equal(0, ServiceProgram.Run("-install", name, "-d", dataDir, "-c", commandPipe, "-e", eventPipe).ExitCode);
        // net start ran the registered "<exe> -run <data>/UnifiedSDK.config".
        ServiceProgram.WaitUntilAnswering(commandPipe, eventPipe);

        Assert.Equal(0, ServiceProgram.Run("-uninstall", name).ExitCode);
        Assert.False(File.Exists(Path.Combine(dataDir, "UnifiedSDK.config")));
        Assert.DoesNotContain(name, File.ReadAllText(Path.Combine(ServiceProgram.ScmDir, "services")));
        using var client = new PipeClient(commandPipe);
        // Once the service is removed nothing listens on the command pipe, so connecting fails
        // within 500 ms.
        Assert.ThrowsAny<Exception>(() => client.Connect(500));
    }

    [Fact]
    public void AllowedClientDirectories_RefuseAClientFromElsewhere()
    {
        var dataDir = Directory.CreateTempSubdirectory("svc").FullName;
        var config = Path.Combine(dataDir, "UnifiedSDK.config");
        var commandPipe = "Cmd" + Guid.NewGuid().ToString("N");
        // -pd limits clients to executables in the data directory, and the test runner lives
        // elsewhere, so its calls must be refused.
        ServiceProgram.Run("-configure", config, "-d", dataDir, "-c", commandPipe, "-e", "Evt" + commandPipe, "-pd", dataDir);
        using var process = ServiceProgram.Start(new StringBuilder(), "-run", config);
        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(commandPipe, "Evt" + commandPipe), false);

        // Until the pipe listens the call times out; then the refused client's call fails.
        ResponseResult result;
        // Retries for up to 60 s: a ConnectionTimeout only means the pipe is not listening yet,
        // while any other result ends the loop.
        var deadline = DateTime.Now.AddSeconds(60);
        do
        {
            result = Assert.Throws<SdkException>(() => sdk.GetCurrentLogLevel()).Response.Error.Result;
        }
        while (result == ResponseResult.ConnectionTimeout && DateTime.Now < deadline);
        // The process is killed before the assertion, so a failed check does not leave the service
        // running.
        process.Kill();

        // Error rather than ConnectionTimeout shows that the pipe answered and refused the client.
        Assert.Equal(ResponseResult.Error, result);
    }
}
