/*
 * Holds the service options filled in from the command line or a JSON arguments file. Each
 * property carries a CommandLineKey attribute with its aliases, help text and flag or hidden
 * settings, and the loader reads these through reflection. The properties are nullable, so an
 * option that was never given stays null, and the checks below rely on that. Validate does not
 * throw: it gathers every problem as a message in one list, so the caller can report them all at
 * once. The result counts as valid only when no message was added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using UnifiedSDK.Core.Model.Enums;
using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Service.CommandLine;

#pragma warning disable S1144
[System.Serializable]
internal class CommandLineConfiguration {
    #region Properties

    [CommandLineKey(["install", "i"], "Installs the service with the specified name")]
    public string? InstallService { get; set; }

    [CommandLineKey(["uninstall", "u"], "Uninstalls the service with the specified name")]
    public string? UninstallService { get; set; }

    [CommandLineKey(["run", "r"], "Runs the service with the specified full configuration file path")]
    public string? RunService { get; set; }

    [CommandLineKey(["data", "d"], "Data directory path")]
    public string? ServiceDataPath { get; set; }

    [CommandLineKey(["log_file", "lf"], "Log file path")]
    public string? LogFilePath { get; set; }

    [CommandLineKey(["installer_log_folder", "ilf"], "Path to folder where installation/uninstallation logs will be stored")]
    public string? InstallerLogFolderPath { get; set; }

    [CommandLineKey(["log_level", "ll"], "Log level (Trace | Debug | Information | Warning | Error | Critical)")]
    public LogLevel? LogLevel { get; set; }

    [CommandLineKey(["cmd", "c"], "Command pipe name")]
    public string? CommandPipeName { get; set; }

    [CommandLineKey(["event", "e"], "Event pipe name")]
    public string? EventPipeName { get; set; }

    [CommandLineKey(["tools", "t"], "Binary tools subdirectory")]
    public string? BinaryToolsSubdirectory { get; set; }

    [CommandLineKey(["perm_dir", "pd"], "Allowed IPC client executable directory paths, semicolon-separated")]
    public string? AllowedClientExeDirectories { get; set; }

    [CommandLineKey(["perm_exe", "pe"], "Allowed IPC client executable paths, semicolon-separated")]
    public string? AllowedClientExePaths { get; set; }

    /// <summary>
    /// This is a flag, so the loader sets it to true when the option is present and does not read a
    /// value after it; when the option is absent it stays null.
    /// </summary>
    [CommandLineKey(["perm_admin", "pa"], "Allowed pipe access only for local and built-in administrators and system account", true)]
    public bool? AllowedAdminOnly { get; set; }

    [CommandLineKey(["perm_sddl", "ps"], "Allowed pipe access for users in SDDL format, semicolon-separated")]
    public string? AllowedPipeSddlSids { get; set; }

    [CommandLineKey(["perm_known", "pk"], "Allowed pipe access for WellKnownSidType users, semicolon-separated")]
    public string? AllowedPipeKnownSids { get; set; }

    /// <summary>
    /// Dynamic pipe naming cannot be combined with -cmd or -event; ValidatePipeNames enforces this.
    /// </summary>
    [CommandLineKey(["dynamic", "dpn"], "Enable dynamic pipe names mode and place the generated names to the specified registry key path")]
    public string? DynamicPipeNamesRegistryKeyPath { get; set; }

    [CommandLineKey(["configure"], "Write the service configuration file to the specified full path.")]
    public string? ServiceConfigurationFilePath { get; set; }

    [CommandLineKey(["netfilter", "nf"], "NetFilter SDK driver name.")]
    public string? NetFilterDriverName { get; set; }

    /// <summary>
    /// Hidden only affects the help text, which skips this option; the loader still accepts -quirk
    /// and -q.
    /// </summary>
    [CommandLineKey(["quirk", "q"], "Load quirk file for testing.", false, hidden: true)]
    public string? QuirkFile { get; set; }

    [CommandLineKey(["perm_service_iu", "psiu"], "Grant interactive users permissions to start and stop the service", true)]
    public bool? SetServicePermissionsForInteractiveUser { get; set; }

    #endregion

    /// <summary>
    /// Every check runs even after an earlier one fails, so all problems are reported together.
    /// These checks test for null rather than empty, so a value set to an empty string in the
    /// arguments file still counts as given here.
    /// </summary>
    public ValidationResult Validate() {
        List<string> errors = [];

        if (InstallService == null && UninstallService == null && ServiceConfigurationFilePath == null && RunService == null) {
            errors.Add("One of the following options needs to be specified: -install, -uninstall, -configure, -run.");
        }

        // Configure and run are not checked against each other or against install and uninstall;
        // only this pair is rejected.
        if (InstallService != null && UninstallService != null) {
            errors.Add("Specifying Install and Uninstall options at the same time is not permitted.");
        }

        ValidateAllowedExeLocation(errors);
        ValidatePipeSecurity(errors);
        ValidatePipeNames(errors);
        ValidateNetFilter(errors);

        return new ValidationResult {
            Errors = errors,
        };
    }

    private void ValidateNetFilter(List<string> errors) {
        // The check only applies when a driver name is actually given, so ARM64 hosts that never
        // mention NetFilter pass.
        if (!string.IsNullOrEmpty(NetFilterDriverName) && SdkEnvironment.GetOsArchitecture() == Architecture.Arm64) {
            errors.Add("NetFilter driver is not supported on ARM64 platform.");
        }
    }

    private void ValidatePipeNames(List<string> errors) {
        // Either fixed name is enough to trigger the conflict; for example, "-c mypipe -dpn
        // SomeKey" produces the error even though no event pipe was named.
        bool isFixedPipeNamesPresent = !string.IsNullOrEmpty(CommandPipeName) || !string.IsNullOrEmpty(EventPipeName);
        bool isDynamicRegistryPresent = !string.IsNullOrEmpty(DynamicPipeNamesRegistryKeyPath);

        if (isFixedPipeNamesPresent && isDynamicRegistryPresent) {
            errors.Add("Specifying both fixed pipe names and dynamic pipe registry path at the same time is not permitted.");
        }
    }

    private void ValidatePipeSecurity(List<string> errors) {
        if (AllowedPipeSddlSids != null) {
            // Empty entries are dropped, so "S-1-5-18;;" yields one SID to check. Any exception
            // from the SecurityIdentifier constructor marks that entry as invalid, and each bad
            // entry adds its own message.
            foreach (string sid in AllowedPipeSddlSids.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                try {
                    _ = new SecurityIdentifier(sid);
                }
                catch {
                    errors.Add($"Invalid sid '{sid}'");
                }
            }
        }

        if (AllowedPipeKnownSids != null) {
            foreach (string knownSid in AllowedPipeKnownSids.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                // Each entry must parse as a WellKnownSidType member name; the result is thrown
                // away because only validity matters here.
                if (!Enum.TryParse<WellKnownSidType>(knownSid, out _)) {
                    errors.Add($"Unknown well known sid '{knownSid}'");
                }
            }
        }
    }

    private void ValidateAllowedExeLocation(List<string> errors) {
        if (AllowedClientExeDirectories != null) {
            // The invalid file-name set is trimmed of slashes, the ';' list separator and the ':'
            // of drive letters, so the whole list can be scanned as one string. A single bad
            // character adds one error quoting the entire value.
            var invalidChars = Path.GetInvalidFileNameChars().Where(c => c != '\\' && c != '/' && c != ';' && c != ':').ToArray();
            if (AllowedClientExeDirectories.Any(c => invalidChars.Contains(c))) {
                errors.Add($"Path contains invalid characters '{AllowedClientExeDirectories}'");
            }
        }

        if (AllowedClientExePaths != null) {
            var invalidChars = Path.GetInvalidFileNameChars().Where(c => c != '\\' && c != '/' && c != ';' && c != ':').ToArray();
            if (AllowedClientExePaths.Any(c => invalidChars.Contains(c))) {
                errors.Add($"Path contains invalid characters '{AllowedClientExePaths}'");
            }
        }
    }

    /// <summary>
    /// Errors defaults to an empty list, so a result built without errors reports IsValid as true.
    /// </summary>
    public sealed class ValidationResult {
        public bool IsValid => Errors.Count == 0;

        public ICollection<string> Errors { get; init; } = new List<string>();
    }
}
#pragma warning restore S1144
