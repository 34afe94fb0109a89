/*
 * Hosted service lifecycle: the constructor cleans up state left by a previous crash, and
 * ExecuteAsync starts the pipe provider and logs the file version. StopAsync tears down netfilter,
 * the SDK and the pipes on a pool thread, then arms a one-shot timer that kills the process 30
 * seconds later.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Service.Model.RPC;
using UnifiedSDK.Tunnel;

namespace UnifiedSDK.Service;

/// <summary>
/// Class providing life cycle methods of the Unified SDK service.
/// </summary>
internal class Worker : BackgroundService
{
    private readonly ILogger logger;
    private readonly PipeProvider pipeProvider;
    private readonly Timer forceStopTimer;

    /// <summary>
    /// Constructor of the class
    /// </summary>
    public Worker(PipeProvider pipeProvider, ILogger<Worker> logger)
    {
        this.logger = logger;
        this.pipeProvider = pipeProvider;
        // Created without a due time, so the timer stays idle until StopAsync arms it.
        forceStopTimer = new Timer(ForceStop);

        // Runs before ExecuteAsync starts the pipes; errors are logged inside and don't fail
        // construction.
        ClearAfterCrash();
    }

    public override Task StartAsync(CancellationToken cancellationToken)
    {
        return base.StartAsync(cancellationToken);
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // If cancellationToken is already cancelled when Task.Run schedules this delegate, it
        // never runs, which skips both the teardown and the kill timer.
        return Task.Run(
                () =>
                {
                    try
                    {
                        // An exception here skips Deinitialize but is logged, and pipe disposal
                        // and the timer still follow.
                        SdkProvider.NetFilterSdkProvider.DisableNetFilter();
                        SdkProvider.Deinitialize();
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, e.Message);
                    }

                    logger.LogInformation($"Worker stopped at: {DateTimeOffset.Now}");

                    pipeProvider.Dispose();

                    // Fires ForceStop once, 30 seconds later, even if the host finishes stopping
                    // on its own.
                    forceStopTimer.Change(TimeSpan.FromSeconds(30), Timeout.InfiniteTimeSpan);
                },
                cancellationToken);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Only OperationCanceledException is caught; any other exception from Start or the version
        // lookup escapes ExecuteAsync synchronously.
        try
        {
            pipeProvider.Start();

            logger.LogInformation($"Worker running at: {DateTimeOffset.Now}");

            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            if (!string.IsNullOrEmpty(exePath))
            {
                var version = FileVersionInfo.GetVersionInfo(exePath).FileVersion;
                logger.LogInformation("Current Unified SDK version: " + version);
            }
        }
        catch (OperationCanceledException ex)
        {
            logger.LogError($"Worker can't start: {DateTimeOffset.Now}", ex);
        }

        // The returned task does no work, so ExecuteAsync completes right after startup.
        return Task.Run(() => { }, stoppingToken);
    }

    private void ForceStop(object arg)
    {
        // Kill ends the process immediately without running any further cleanup.
        Process.GetCurrentProcess().Kill();
    }

    /// <summary>
    /// Clear after a crash when previously host process exited without de-initializing tunnel SDKs and NetFilter. 
    /// </summary>
    /// <remarks>To avoid potential corruption of client configuration state.</remarks>
    private void ClearAfterCrash()
    {
        try
        {
            SdkProvider.ClearAfterCrash();
        }
        catch (Exception e)
        {
            logger.LogError($"An error occurred while performing an after crash cleanup: {e}");
        }
    }
}
