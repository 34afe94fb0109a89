/*
 * Starts the built service executable with the sc.exe and net stubs first on its PATH and their
 * registrations kept in ScmDir. Start collects stdout and stderr into one StringBuilder and
 * returns while the process runs. Run waits for the process to exit and returns its exit code and
 * output. WaitUntilAnswering polls the command pipe until the service answers.
 */
using System.Diagnostics;
using System.Text;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Service.Tests;

/// <summary>
/// Runs the built service program (its apphost next to the tests) with the sc.exe and net
/// stand-ins of stubs/Windows on its PATH and their registrations in a temporary folder.
/// </summary>
internal static class ServiceProgram
{
    internal static readonly string ScmDir = Directory.CreateTempSubdirectory("scm").FullName;

    private static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "UnifiedSDK.Service");

    internal static Process Start(StringBuilder output, params string[] args)
    {
        var info = new ProcessStartInfo(Exe) { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each argument on its own, so values with spaces need no quoting.
        args.ToList().ForEach(info.ArgumentList.Add);
        // Putting the stub folder first makes its sc.exe and net win over any copies further down
        // the PATH.
        info.Environment["PATH"] = FindStubs() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        // Tells the stubs to keep their registrations in ScmDir, where the install test reads the
        // "services" file.
        info.Environment["UNIFIEDSDK_SCM_DIR"] = ScmDir;
        var process = new Process { StartInfo = info };
        // Output and error lines can arrive on different threads, and StringBuilder must not be
        // written by two threads at once.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    internal static (int ExitCode, string Output) Run(params string[] args)
    {
        var output = new StringBuilder();
        using var process = Start(output, args);
        // Waiting with no timeout also waits for both redirected streams to end, so the output is
        // complete when it is read.
        process.WaitForExit();
        return (process.ExitCode, output.ToString());
    }

    /// <summary>
    /// Waits until the service answers on its command pipe.
    /// </summary>
    internal static void WaitUntilAnswering(string commandPipe, string eventPipe)
    {
        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(commandPipe, eventPipe), false);
        // Tries every 200 ms. The exception filter swallows SdkException only until the 60 s
        // deadline; after that, the next failure propagates.
        for (var deadline = DateTime.Now.AddSeconds(60); ; Thread.Sleep(200))
        {
            try
            {
                sdk.GetCurrentLogLevel();
                return;
            }
            catch (SdkException) when (DateTime.Now < deadline)
            {
            }
        }
    }

    private static string FindStubs()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder to the first parent that holds
        // stubs/Windows/sc.exe.
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Windows", "sc.exe")))
        {
            dir = dir.Parent!;
        }

        return Path.Combine(dir.FullName, "stubs", "Windows");
    }
}
