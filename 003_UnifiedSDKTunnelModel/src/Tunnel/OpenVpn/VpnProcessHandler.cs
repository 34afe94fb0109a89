/*
 * Starts and stops the OpenVPN process for a tunnel and cleans up after it. EnsureLaunchedAsync
 * returns the id of a running process, or it checks the executable and its libraries and then
 * calls LaunchAsync. LaunchAsync writes the auth, certificate and config files through
 * VpnProcessInfo, queues their deletion and starts the process on a worker thread. A started
 * process is attached to a SystemProcessJob, and its exit is forwarded to the tunnel provider's
 * notification proxy. Stop asks for a graceful shutdown; Dispose stops the process, waits for it,
 * deletes the written files and releases the job.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn
{
    internal sealed class VpnProcessHandler : IDisposable
    {
        /// <summary>
        /// Set by TryLaunchProcessAsync on each launch; it keeps referring to the process after
        /// that process has exited.
        /// </summary>
        internal Process VpnProcess { get; private set; }
        private readonly ILogger<VpnProcessHandler> logger;
        private readonly TunnelProvider tunnelProvider;
        /// <summary>
        /// Cleanup steps queued by LaunchAsync and run by Dispose; each launch appends its own
        /// entries.
        /// </summary>
        private readonly List<Action> disposeActions = [];
        /// <summary>
        /// Created on each launch in SetProcessAsChild; null if attaching failed.
        /// </summary>
        private SystemProcessJob systemProcessJob;
        private bool disposedValue;

        public VpnProcessHandler(ILogger<VpnProcessHandler> logger, TunnelProvider tunnel)
        {
            this.logger = logger;
            tunnelProvider = tunnel;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal async Task<int> EnsureLaunchedAsync(
            string vpnExecutablePath,
            string protocol,
            IEnumerable<ProvidedServer> servers,
            string userName,
            string password,
            string certificate,
            bool enableLog,
            bool blockOutsideDns,
            string dataDirectoryPath,
            string authFilePath,
            string certificateFilePath,
            string configFilePath,
            string logFilePath,
            string libcryptoPath,
            string libpkcsPath,
            string libsslPath,
            string vcruntimePath)
        {
            // A running process is reused, so repeated calls return the same id without rewriting
            // files or re-checking binaries.
            if (IsLaunched(VpnProcess))
            {
                return VpnProcess.Id;
            }

            try
            {
                logger.LogDebug($"Starting " + vpnExecutablePath);

                // Any failure here or in LaunchAsync is logged and rethrown as
                // OpenVpnTunnelException with TunnelProcessStartFailed, carrying the inner
                // exception and the process id if a process object exists; an
                // OpenVpnTunnelException from LaunchAsync is wrapped again.
                Check.FileExistsAndIsTrusted(vpnExecutablePath);
                Check.FileExistsAndIsTrusted(libcryptoPath);
                Check.FileExistsAndIsTrusted(libpkcsPath);
                Check.FileExistsAndIsTrusted(libsslPath);
                Check.FileExistsAndIsTrusted(vcruntimePath);

                return await LaunchAsync(vpnExecutablePath, protocol, servers, userName, password, certificate, enableLog, blockOutsideDns,
                    dataDirectoryPath, authFilePath, certificateFilePath, configFilePath, logFilePath).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot start VPN process " + vpnExecutablePath);
                throw new OpenVpnTunnelException(OperationalError.TunnelProcessStartFailed, "OpenVPN process start failed.", vpnProcessId: VpnProcess?.Id, innerException: ex);
            }
        }

        /// <summary>
        /// What follows the trust checks of <see cref="EnsureLaunchedAsync"/>: writes the files and
        /// starts the process.
        /// </summary>
        internal async Task<int> LaunchAsync(
            string vpnExecutablePath,
            string protocol,
            IEnumerable<ProvidedServer> servers,
            string userName,
            string password,
            string certificate,
            bool enableLog,
            bool blockOutsideDns,
            string dataDirectoryPath,
            string authFilePath,
            string certificateFilePath,
            string configFilePath,
            string logFilePath)
        {
            // Creates the data directory if it is absent, before any file is written.
            var directory = new DirectoryInfo(dataDirectoryPath);

            if (!directory.Exists)
            {
                directory.Create();
            }

            // GetInfo writes the auth, certificate and config files as a side effect. The
            // certificate's '\n' line breaks become platform line breaks first, e.g. CRLF on
            // Windows.
            var startInfo = VpnProcessInfo
                .GetInfo(
                    vpnExecutablePath,
                    protocol,
                    servers,
                    userName,
                    password,
                    certificate.Replace("\n", Environment.NewLine, StringComparison.Ordinal),
                    enableLog,
                    blockOutsideDns,
                    authFilePath,
                    certificateFilePath,
                    configFilePath,
                    logFilePath);

            // Queued once the files are written, so Dispose deletes them whether or not the
            // process then starts.
            disposeActions.Add(() => File.Delete(certificateFilePath));
            disposeActions.Add(() => File.Delete(authFilePath));
            disposeActions.Add(() => File.Delete(configFilePath));

            if (enableLog)
            {
                // The log file is deleted only when logging was enabled for this launch.
                disposeActions.Add(() => File.Delete(logFilePath));
            }

            // False means the process had already exited or could not be attached to the job;
            // VpnProcess may still be set, so its id goes into the exception.
            if (await TryLaunchProcessAsync(startInfo).ConfigureAwait(false))
            {
                logger.LogDebug("Started VPN process " + vpnExecutablePath);
                return VpnProcess.Id;
            }
            else
            {
                throw new OpenVpnTunnelException(OperationalError.TunnelProcessStartFailed, "OpenVPN process start failed.", vpnProcessId: VpnProcess?.Id);
            }
        }

        internal void Stop()
        {
            if (!IsLaunched(VpnProcess))
            {
                return;
            }

            SetSignalEvent();
        }

        internal bool IsLaunched()
        {
            return IsLaunched(VpnProcess);
        }

        private static bool IsLaunched(Process process)
        {
            // HasExited throws when the Process object has no associated process, and that case
            // counts as not launched.
            try
            {
                return process is not null && !process.HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The event is created by the OpenVPN process, so if none exists yet there is nothing to
        /// signal and the call does nothing. Named events exist only on Windows; elsewhere OpenVPN
        /// is asked to shut down by SIGTERM.
        /// </summary>
        private void SetSignalEvent()
        {
            if (!OperatingSystem.IsWindows())
            {
                NativeMethods.kill(VpnProcess.Id, NativeMethods.SIGTERM);
            }
            else if (EventWaitHandle.TryOpenExisting(VpnProcessInfo.SignalEventName, out EventWaitHandle handle))
            {
                // Setting this event is what the config's '--service' line tells OpenVPN to watch
                // as its exit signal.
                handle.Set();
            }
        }

        /// <summary>
        /// Clears an event still set from an earlier shutdown before a new process starts, so the
        /// new OpenVPN does not see an exit signal at once; on other platforms there is nothing to
        /// reset.
        /// </summary>
        private static void ResetSignalEvent()
        {
            if (OperatingSystem.IsWindows() && EventWaitHandle.TryOpenExisting(VpnProcessInfo.SignalEventName, out EventWaitHandle handle))
            {
                handle.Reset();
            }
        }

        private void OnProcessExited(object sender, EventArgs eventArgs)
        {
            if (VpnProcess is not null)
            {
                // Unsubscribes first, so the exit is forwarded at most once for this process, then
                // passes the exit code to the notification proxy.
                VpnProcess.Exited -= OnProcessExited;
                tunnelProvider.NotificationProxy.InvokeExited(VpnProcess, new ProcessExitEventArgs(VpnProcess.ExitCode));
            }
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                // A running process is asked to stop and then waited on with no timeout, so
                // Dispose blocks until OpenVPN exits.
                if (IsLaunched())
                {
                    Stop();
                    VpnProcess?.WaitForExit();
                }

                foreach (var action in disposeActions)
                {
                    // Each deletion gets one retry after a one-second pause; a second failure is
                    // logged, and the remaining actions still run.
                    try
                    {
                        action();
                    }
                    catch
                    {
                        Thread.Sleep(1000);

                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex, "Failed to clear after OpenVpn tunnel usage");
                        }
                    }
                }

                // The job is released last, after the process has exited and the files are
                // deleted.
                systemProcessJob?.Dispose();
            }

            // Once set, later Dispose calls do nothing.
            disposedValue = true;
        }

        private async Task<bool> TryLaunchProcessAsync(ProcessStartInfo startInfo)
        {
            // Starting the process and attaching it to the job run on a thread-pool thread rather
            // than the caller's.
            return await Task.Run(() =>
            {
                ResetSignalEvent();
                VpnProcess = Process.Start(startInfo);
                // Exited is raised only when EnableRaisingEvents is true.
                VpnProcess.EnableRaisingEvents = true;
                VpnProcess.Exited += OnProcessExited;
                // Success needs a process that is still running and a successful job attach; '&&'
                // skips the attach when the process has already exited.
                return IsLaunched(VpnProcess) && SetProcessAsChild(VpnProcess);
            }).ConfigureAwait(false);
        }

        private bool SetProcessAsChild(Process process)
        {
            try
            {
                systemProcessJob = new();
                systemProcessJob.AddProcess(process.Handle);
                return true;
            }
            catch (Exception ex)
            {
                // The partly built job is disposed and the field cleared, so a failed attach
                // leaves no job for Dispose to release.
                logger.LogError(ex, $"[{nameof(SetProcessAsChild)}] failed");
                systemProcessJob?.Dispose();
                systemProcessJob = null;
            }

            return false;
        }
    }
}
