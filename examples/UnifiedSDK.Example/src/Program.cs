/*
 * Chooses the pipe names from the arguments and hooks a console printer to each of six SDK events.
 * It then runs four calls through the local Call helper, which prints each result and counts
 * SdkException failures to choose the exit code.
 */
using System;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Example
{
    /// <summary>
    /// Connects to a running UnifiedSDK.Service over its command and event pipes, prints every
    /// event it sends, and makes a few calls, printing each answer or error.
    /// Usage: UnifiedSDK.Example [commandPipeName eventPipeName]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Fixed names need both arguments. With fewer than two the default options are used,
            // and arguments past the second are ignored.
            PipeOptions options = args.Length >= 2
                ? PipeOptions.CreateWithFixedNaming(args[0], args[1])
                : PipeOptions.CreateDefault();

            // using var disposes the SDK when Main returns, after the exit code has been computed.
            using var sdk = new SDK(options);
            sdk.StateChanged += (s, e) => Console.WriteLine($"event StateChanged: {e.State}");
            sdk.ErrorOccurred += (s, e) => Console.WriteLine($"event ErrorOccurred: {e.Error} {e.Message}");
            sdk.TrafficChanged += (s, e) => Console.WriteLine($"event TrafficChanged: rx {e.Rx} tx {e.Tx}");
            sdk.ProcessExited += (s, e) => Console.WriteLine($"event ProcessExited: {e.ExitCode}");
            sdk.DomainQueried += (s, e) => Console.WriteLine($"event DomainQueried: {string.Join(", ", e.DomainQueried.DomainList)}");
            sdk.HydraFireshieldDomainBlocked += (s, e) => Console.WriteLine($"event HydraFireshieldDomainBlocked: {e.DomainBlockedCount}");

            // The local function Call captures this variable, so every failure it counts is seen
            // by the return below.
            int failures = 0;
            Call("GetConnectionState", () => { var r = sdk.GetConnectionState(); return $"{r.Result} {r.OperationalState} {r.Message}"; });
            Call("GetCurrentLogLevel", () => { var r = sdk.GetCurrentLogLevel(); return $"{r.Result} {r.LogLevel} {r.Message}"; });
            Call("ConfigureLogLevel(Debug)", () => Describe(sdk.ConfigureLogLevel(LogLevel.Debug)));
            Call("SetAnalyticsEnabled(false)", () => Describe(sdk.SetAnalyticsEnabled(false)));
            // The exit code is 0 only when all four calls return normally; a single SdkException
            // already makes it 1.
            return failures == 0 ? 0 : 1;

            void Call(string name, Func<string> call)
            {
                try
                {
                    Console.WriteLine($"{name}: {call()}");
                }
                catch (SdkException ex)
                {
                    // Only SdkException is caught and counted. Any other exception leaves Main and
                    // skips the remaining calls.
                    failures++;
                    Console.WriteLine($"{name}: error {ex.Response.Error.Result}: {ex.Message}");
                }
            }
        }

        private static string Describe(MethodResponse response) => $"{response.Result} {response.Message}";
    }
}
