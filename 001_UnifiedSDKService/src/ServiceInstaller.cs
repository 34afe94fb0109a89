/*
 * Installs and removes a Windows service by running sc.exe and net as child processes. Install
 * creates an auto-start service whose command line runs this executable with -run and the config
 * path, starts it, and can then replace its security descriptor. Uninstall first recovers the
 * config path from the installed service's command line. It then stops the service, or, when the
 * service isn't running, a netfilter driver named in that config, and deletes the service and
 * finally the config file. Every command goes through StartProcessWithLogging, which only logs
 * failures, so one failed step doesn't stop the next.
 */
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NLog;
using UnifiedSDK.Service.Model;

namespace UnifiedSDK.Service;

internal static class ServiceInstaller
{
    /// <summary>
    /// Exposes command-line parsing to tests; a line that doesn't parse comes back as an empty
    /// executable path and a null config path.
    /// </summary>
    internal static class TestAccessor
    {
        internal static void ParseServiceCommandLine(string commandLine, out string executablePath,
            out string runConfigFilePath)
        {
            var installedServiceInfo = ServiceInstaller.ParseServiceCommandLine(commandLine) ?? new InstalledServiceInfo("", null);
            (executablePath, runConfigFilePath) = installedServiceInfo;
        }
    }

    internal static void InstallService(string serviceName, string configFilePath, bool setServicePermissions)
    {
        logger?.Info("Service install started");

        var exePath = Process.GetCurrentProcess().MainModule?.FileName;
        // The outer quotes make sc.exe see a single argument whose \" sequences become literal
        // quotes. For exePath C:\A\svc.exe and config C:\D\c.config, the service's command line
        // becomes "C:\A\svc.exe" -run "C:\D\c.config", which is the form ParseServiceCommandLine
        // reads back.
        var binpath = $"\"\\\"{exePath}\\\" -run \\\"{configFilePath}\\\"\"";

        // sc.exe requires a space after each option's equals sign, as in start= auto.
        var startInfo = new ProcessStartInfo
        {
            FileName = "sc.exe",
            Arguments = $"create \"{SanitizeServiceName(serviceName)}\" start= auto binpath= {binpath}",
            UseShellExecute = false,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true
        };

        logger?.Info($"Creating service. Service name: {serviceName}, binpath = {binpath}");
        StartProcessWithLogging(startInfo);

        var restartServiceStartInfo = new ProcessStartInfo
        {
            FileName = "net",
            Arguments = $"start \"{SanitizeServiceName(serviceName)}\"",
            UseShellExecute = false,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true
        };

        logger?.Info($"Starting service. Service name: {serviceName}");
        StartProcessWithLogging(restartServiceStartInfo);

        // Runs after the service has started; sdset replaces the whole descriptor with
        // InteractiveUserDACL.
        if (setServicePermissions)
        {
            var setPermissionsStartInfo = new ProcessStartInfo
            {
                FileName = "sc.exe",
                Arguments = $"sdset \"{SanitizeServiceName(serviceName)}\" \"{InteractiveUserDACL}\"",
                UseShellExecute = false,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            logger?.Info($"Setting permissions for interactive users. Service name: {serviceName}");
            StartProcessWithLogging(setPermissionsStartInfo);
        }

        logger?.Info("Service install finished");
    }

    /// <summary>
    /// Executable path and the optional -run config path parsed from a service command line;
    /// RunConfigFilePath is null when -run is absent.
    /// </summary>
    private record InstalledServiceInfo(string ExecutablePath, string RunConfigFilePath);

    /// <summary>
    /// Returns null when sc qc fails, when no binary path is found in its output or in the
    /// registry, or when nothing follows the first colon.
    /// </summary>
    private static InstalledServiceInfo GetInstalledServiceInfo(string serviceName)
    {
        var processStartInfo = new ProcessStartInfo
        {
            FileName = "sc.exe",
            Arguments = $"qc \"{SanitizeServiceName(serviceName)}\"",
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        logger?.Info("Attempting to read installed service info");
        using var process = Process.Start(processStartInfo) ??
                            throw new InvalidOperationException("Failed to start sc.exe process");
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        // A nonzero exit returns null here, so the registry fallback below only serves output that
        // lacks the BINARY_PATH_NAME line.
        if (process.ExitCode != 0)
        {
            logger?.Error($"Failed to read installed service info, ExitCode = {process.ExitCode}");
            return null;
        }

        logger?.Info("Installed service info read successful, trying to get BINARY_PATH_NAME");

        // sc qc prints lines such as BINARY_PATH_NAME : <command line>; the first line that starts
        // with that label, after leading spaces, is taken.
        var binaryPathName = output
            .Split('\n')
            .FirstOrDefault(line => line.TrimStart().StartsWith("BINARY_PATH_NAME", StringComparison.Ordinal));
        if (string.IsNullOrEmpty(binaryPathName))
        {
            // Falls back to the ImagePath value of the service's key under
            // HKLM\SYSTEM\CurrentControlSet\Services.
            var imagePath = GetServiceRegisterKey(serviceName)?.GetValue("ImagePath");
            if (imagePath == null)
            {
                logger?.Error($"BINARY_PATH_NAME not found for the service {serviceName}");
                return null;
            }

            binaryPathName = (string)imagePath;
        }

        logger?.Info($"BINARY_PATH_NAME for the service {serviceName} is set to {binaryPathName}");

        // Keeps the text after the first colon, which drops the label and its separator; Trim also
        // removes the \r left over from splitting on \n.
        var commandLine = binaryPathName[(binaryPathName.IndexOf(':', StringComparison.Ordinal) + 1)..].Trim();
        if (string.IsNullOrEmpty(commandLine))
        {
            return null;
        }

        return ParseServiceCommandLine(commandLine);
    }

    private static InstalledServiceInfo ParseServiceCommandLine(string commandLine)
    {
        // Group 2 is a quoted executable path and group 3 an unquoted one that can't start with -;
        // after an optional -run, group 6 or group 7 holds the quoted or unquoted config path.
        // Only the start is anchored, so trailing text is ignored.
        var regex = new Regex(@"^(\""([^""]+)\""|([^-\s][^\s]*))(\s+-run\s+(\""([^""]+)\""|([^\s]+)))?");
        var match = regex.Match(commandLine);
        if (match.Success)
        {
            // For example, "C:\A\svc.exe" -run "C:\D\c.config" yields group 2 = C:\A\svc.exe and
            // group 6 = C:\D\c.config, while C:\A\svc.exe alone yields group 3 and a null config
            // path.
            var executablePath = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
            var configPath = match.Groups[6].Success
                ? match.Groups[6].Value
                : match.Groups[7].Success
                    ? match.Groups[7].Value
                    : null;
            return new InstalledServiceInfo(executablePath, configPath);
        }

        return null;
    }

    /// <summary>
    /// Prefers the -run path when that file exists. Otherwise it tries the executable's path with
    /// the extension removed, so C:\A\svc.exe gives C:\A\svc. Returns null when neither file exists
    /// or the service info can't be read.
    /// </summary>
    private static string TryFindInstalledConfigFilePath(string serviceName)
    {
        var installedServiceInfo = GetInstalledServiceInfo(serviceName);
        if (installedServiceInfo == null)
        {
            logger?.Info("Service is not installed or is installed incorrectly");
            return null;
        }

        var (executablePath, configPath) = installedServiceInfo;
        if (configPath != null && File.Exists(configPath))
        {
            return configPath;
        }

        var implicitConfigPath = Path.Combine(Path.GetDirectoryName(executablePath),
            Path.GetFileNameWithoutExtension(executablePath));
        if (!File.Exists(implicitConfigPath))
        {
            return null;
        }

        return implicitConfigPath;
    }

    internal static void UninstallService(string serviceName)
    {
        logger?.Info("Service uninstall started");

        // Looked up before uninstalling, while the service entry still holds the command line. The
        // file is deleted only afterwards, because UninstallServiceCore may read it to find the
        // netfilter driver.
        var configFilePath = TryFindInstalledConfigFilePath(serviceName);

        UninstallServiceCore(serviceName, configFilePath);
        if (configFilePath != null)
        {
            DeleteConfigFile(configFilePath);
        }

        logger?.Info("Service uninstall finished");
    }

    /// <summary>
    /// A missing file is skipped, and any deletion error is logged, never thrown.
    /// </summary>
    private static void DeleteConfigFile(string configFilePath)
    {
        try
        {
            logger?.Info("Deleting configuration file");
            if (File.Exists(configFilePath))
            {
                File.Delete(configFilePath);
                logger?.Info("Configuration file deleted");
            }
        }
        catch
        {
            logger?.Error($"Failed to delete configuration file. File path: {configFilePath}");
        }
    }

    /// <summary>
    /// Any exception is logged and ends the method, so the sc delete step is then skipped. This
    /// includes ServiceController.Status throwing for a service that doesn't exist.
    /// </summary>
    private static void UninstallServiceCore(string serviceName, string configFilePath)
    {
        try
        {
            bool isRunning;
            if (OperatingSystem.IsWindows())
            {
                using var controller = new System.ServiceProcess.ServiceController(serviceName);
                isRunning = controller.Status == System.ServiceProcess.ServiceControllerStatus.Running;
            }
            else
            {
                // No service controller here: sc.exe answers the state.
                isRunning = IsServiceRunning(serviceName);
            }

            if (isRunning)
            {
                var stopServiceStartInfo = new ProcessStartInfo
                {
                    FileName = "net",
                    Arguments = $"stop \"{SanitizeServiceName(serviceName)}\"",
                    UseShellExecute = false,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                logger?.Info($"Stopping the service. Service name: {serviceName}");
                StartProcessWithLogging(stopServiceStartInfo);
            }
            else if (configFilePath != null)
            {
                // try to stop netfilter in case the service has been killed
                StopNetFilterServiceIfRunning(configFilePath);
            }

            // Runs whether or not a stop was needed; a nonzero exit from sc delete is only logged.
            var deleteServiceStartInfo = new ProcessStartInfo
            {
                FileName = "sc.exe",
                Arguments = $"delete \"{SanitizeServiceName(serviceName)}\"",
                UseShellExecute = false,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            logger?.Info($"Deleting the service. Service name: {serviceName}");
            StartProcessWithLogging(deleteServiceStartInfo);
        }
        catch (Exception ex)
        {
            logger?.Error($"Unable to uninstall the service. Error: {ex.Message}");
        }
    }

    /// <summary>
    /// True only when sc query exits with 0 and its output contains RUNNING; failing to start
    /// sc.exe throws instead.
    /// </summary>
    private static bool IsServiceRunning(string serviceName)
    {
        var processStartInfo = new ProcessStartInfo
        {
            FileName = "sc.exe",
            Arguments = $"query \"{SanitizeServiceName(serviceName)}\"",
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = Process.Start(processStartInfo) ??
                            throw new InvalidOperationException("Failed to start sc.exe process");
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode == 0 && output.Contains("RUNNING", StringComparison.Ordinal);
    }

    private static void StopNetFilterServiceIfRunning(string configFilePath)
    {
        // TryLoad returns null for a corrupt config, so nothing is stopped in that case; a config
        // without NetFilterDriverName is skipped the same way.
        var configuration = ServiceConfigurationStorageAccessor.TryLoad(configFilePath);
        var netFilterDriverName = configuration?.NetFilterDriverName;
        if (netFilterDriverName != null &&
            UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.NetFilterServiceController.IsServiceRunning(
                netFilterDriverName))
        {
            logger?.Info("Attempting to stop netfilter service");
            UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.NetFilterServiceController.StopService(
                netFilterDriverName);
        }
    }

    /// <summary>
    /// Each call builds a file name in installLogPath from the mode and a local yyyyMMddHHmmss
    /// timestamp. It replaces the global NLog configuration and then fetches this class's logger.
    /// </summary>
    internal static void InitLogger(string mode, string installLogPath)
    {
        var logFilePath = Path.Combine(installLogPath,
            $"UnifiedSDK.Service_{mode}_{DateTime.Now:yyyyMMddHHmmss}.log");
        LogManager.Configuration =
            Helpers.GetInstallerNlogConfig(logFilePath,
                "${longdate} | ${level:uppercase=true:padding=-5} | ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10}");
        logger = LogManager.GetCurrentClassLogger();
    }

    internal static void LogMessage(string message)
    {
        logger?.Info(message);
    }

    private static RegistryKey GetServiceRegisterKey(string serviceName)
    {
        var serviceRegKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + serviceName);

        return serviceRegKey;
    }

    /// <summary>
    /// Removes double quotes so the name can't close the quoted argument it is placed in; a null
    /// name stays null.
    /// </summary>
    private static string SanitizeServiceName(string serviceName)
    {
        return serviceName?.Replace("\"", string.Empty);
    }

    /// <summary>
    /// Waits synchronously for the child process to exit. A nonzero exit code, a null process or a
    /// thrown exception is only logged, so callers always continue.
    /// </summary>
    private static void StartProcessWithLogging(ProcessStartInfo startInfo)
    {
        logger?.Info($"Starting process for command \"{startInfo.FileName} {startInfo.Arguments}\"");
        try
        {
            using var process = Process.Start(startInfo);
            process?.WaitForExit();
            if (process == null)
            {
                logger?.Error($"Failed to start process for command \"{startInfo.FileName}\"");
            }
            else
            {
                logger?.Info($"Process for command \"{startInfo.FileName}\" finished, ExitCode = {process.ExitCode}");
            }
        }
        catch (Exception ex)
        {
            logger?.Error(ex, "Exception occurred while starting the process");
        }
    }

    // This is the string representation of Windows Security Descriptor.
    // See the link for details.
    // https://learn.microsoft.com/en-us/windows/win32/services/service-security-and-access-rights
    private const string InteractiveUserDACL =
    "D:"                    /* Discretionary ACL */
    + "(A;;CCLCSWRPWPDTLOCRRC;;;SY)"             /* Allow query/start/stop/pause-continue, interrogate, enumerate dependents,
                                                    and read permissions to the local system account. */
    + "(A;;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;BA)"     /* Allow full control to the built-in administrators group. */
    + "(A;;CCLCSWLOCRRCRPWP;;;IU)"               /* Allow query, interrogate, enumerate dependents, start, and stop service
                                                    to interactive users (users who log on to the local computer interactively). */
    + "(A;;CCLCSWLOCRRC;;;SU)"                   /* Allow query, interrogate, and enumerate dependents
                                                    to service users (users who log on to the local computer as a service). */
    + "S:"                  /* System Access Control List */
    + "(AU;FA;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;WD)"; /* Audit failed attempts by everyone to open the service object with full access. */

    /// <summary>
    /// Null until InitLogger runs; every use goes through ?., so messages logged earlier are
    /// dropped.
    /// </summary>
    private static NLog.Logger logger;
}
