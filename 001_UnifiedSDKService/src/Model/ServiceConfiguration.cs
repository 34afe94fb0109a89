using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using UnifiedSDK.Core.Model.Enums;
using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;
using UnifiedSDK.Service.CommandLine;

namespace UnifiedSDK.Service.Model;

[Serializable]
internal class ServiceConfiguration
{
    /// <summary>
    /// Data is stored under the machine-wide application data folder, in a subfolder named after
    /// the executing assembly.
    /// </summary>
    internal static readonly string DefaultServiceDataPath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        Assembly.GetExecutingAssembly().GetName().Name);

    /// <summary>
    ///     Path to the config file and other service data.
    /// </summary>
    public string ServiceDataPath { get; set; }

    /// <summary>
    ///     Path to the log file the service will log all events.
    /// </summary>
    public string LogFilePath { get; set; }

    /// <summary>
    ///     The log level of the service
    /// </summary>
    public LogLevel LogLevel { get; set; }

    /// <summary>
    ///     The name of the command pipe
    /// </summary>
    public string CommandPipeName { get; set; }

    /// <summary>
    ///     The name of the event pipe
    /// </summary>
    public string EventPipeName { get; set; }

    /// <summary>
    ///     A subdirectory of <see cref="ServiceDataPath"/> where Hydra binaries are located.
    /// </summary>
    public string BinaryToolsSubdirectory { get; set; }

    /// <summary>
    ///     An array of allowed directories of clients that can connect to the service. 
    /// </summary>
    public string[] AllowedClientExeDirectories { get; set; }

    /// <summary>
    ///    An array of allowed executable full paths of clients that can connect to the service. 
    /// </summary>
    public string[] AllowedClientExePaths { get; set; }

    public List<string> PipePermissions { get; set; }

    /// <summary>
    /// Path to the registry key containing dynamic pipes entries.
    /// </summary>
    public string DynamicPipeNamesRegistryKeyPath { get; set; }

    /// <summary>
    /// Path to the file containing quirks.
    /// </summary>
    public string QuirkFile { get; set; }

    /// <summary>
    /// The name of the netfilter driver that will be used.
    /// </summary>
    public string NetFilterDriverName { get; set; }

    /// <summary>
    /// Default constructor setting some reasonable defaults.
    /// </summary>
    public ServiceConfiguration()
    {
        ServiceDataPath = DefaultServiceDataPath;
        // The log file is named after the running executable. For example, svc.exe logs to
        // <ServiceDataPath>\logs\svc.log.
        LogFilePath = Path.Combine(ServiceDataPath, "logs", Path.GetFileNameWithoutExtension(Environment.ProcessPath) + ".log");
        CommandPipeName = "UnifiedSDKVPNCommandPipe";
        EventPipeName = "UnifiedSDKVPNEventPipe";

        LogLevel = LogLevel.Error;
    }

    internal static string GetDefaultConfigFilePath(string serviceDataDirectoryPath)
    {
        return Path.Combine(serviceDataDirectoryPath, "UnifiedSDK.config");
    }

    internal static class PipePermissionConst
    {
        /// <summary>
        /// Verbatim string, so the separator is a colon followed by two backslashes, as in
        /// known:\\LocalSystemSid.
        /// </summary>
        public const string Delimiter = @":\\";
        public const string WellKnownSidType = "known";
        public const string SDDL = "sid";
    }

    /// <summary>
    /// Sets the command line parameters to the service configuration.
    /// </summary>
    /// <param name="commandLineConfiguration">A CommandLineConfiguration containing the command line parameters.</param>
    internal void LoadCommandLineParameters(CommandLineConfiguration commandLineConfiguration)
    {
        if (commandLineConfiguration.LogLevel.HasValue)
        {
            LogLevel = commandLineConfiguration.LogLevel.Value;
        }

        // Order matters here. A new data path rebases the log file first, then an explicit
        // LogFilePath below overrides it.
        if (!string.IsNullOrEmpty(commandLineConfiguration.ServiceDataPath))
        {
            // The path is made absolute so it resolves the same way regardless of the process
            // working directory.
            ServiceDataPath = Path.GetFullPath(commandLineConfiguration.ServiceDataPath);

            if (!Directory.Exists(ServiceDataPath))
            {
                Directory.CreateDirectory(ServiceDataPath);
            }

            LogFilePath = Path.Combine(ServiceDataPath, "logs", Path.GetFileNameWithoutExtension(Environment.ProcessPath) + ".log");
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.LogFilePath))
        {
            LogFilePath = commandLineConfiguration.LogFilePath;
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.CommandPipeName))
        {
            CommandPipeName = commandLineConfiguration.CommandPipeName;
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.EventPipeName))
        {
            EventPipeName = commandLineConfiguration.EventPipeName;
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.BinaryToolsSubdirectory))
        {
            BinaryToolsSubdirectory = commandLineConfiguration.BinaryToolsSubdirectory;
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.AllowedClientExeDirectories))
        {
            AllowedClientExeDirectories = LoadStringArray(commandLineConfiguration.AllowedClientExeDirectories);
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.AllowedClientExePaths))
        {
            AllowedClientExePaths = LoadStringArray(commandLineConfiguration.AllowedClientExePaths);
        }

        // Becomes null when none of the three permission options is given. Any earlier value is
        // discarded.
        PipePermissions = LoadPipePermissions(commandLineConfiguration);

        if (!string.IsNullOrEmpty(commandLineConfiguration.DynamicPipeNamesRegistryKeyPath))
        {
            DynamicPipeNamesRegistryKeyPath = commandLineConfiguration.DynamicPipeNamesRegistryKeyPath;
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.QuirkFile))
        {
            QuirkFile = commandLineConfiguration.QuirkFile;
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.NetFilterDriverName))
        {
            NetFilterDriverName = commandLineConfiguration.NetFilterDriverName;
        }
    }

    /// <summary>
    /// Builds entries of the form "&lt;type&gt;:\\&lt;value&gt;", where the type is "known" for
    /// WellKnownSidType names and "sid" for SDDL strings. Returns null when no option applies.
    /// </summary>
    private static List<string> LoadPipePermissions(CommandLineConfiguration commandLineConfiguration)
    {
        List<string> permissions = null;
        // Admin-only adds the administrator account, the built-in Administrators group and
        // LocalSystem, each by WellKnownSidType name.
        if (commandLineConfiguration.AllowedAdminOnly.GetValueOrDefault())
        {
            permissions = new List<string>
            {
                $"{PipePermissionConst.WellKnownSidType}{PipePermissionConst.Delimiter}{WellKnownSidType.AccountAdministratorSid}",
                $"{PipePermissionConst.WellKnownSidType}{PipePermissionConst.Delimiter}{WellKnownSidType.BuiltinAdministratorsSid}",
                $"{PipePermissionConst.WellKnownSidType}{PipePermissionConst.Delimiter}{WellKnownSidType.LocalSystemSid}"
            };
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.AllowedPipeSddlSids))
        {
            permissions ??= new();

            permissions.AddRange(LoadStringArray(commandLineConfiguration.AllowedPipeSddlSids)
                .Select(p => PipePermissionConst.SDDL + PipePermissionConst.Delimiter + p));
        }

        if (!string.IsNullOrEmpty(commandLineConfiguration.AllowedPipeKnownSids))
        {
            permissions ??= new();

            permissions.AddRange(LoadStringArray(commandLineConfiguration.AllowedPipeKnownSids)
                .Select(p => PipePermissionConst.WellKnownSidType + PipePermissionConst.Delimiter + p));
        }

        // Removes duplicates produced by overlapping options and keeps first-seen order.
        permissions = permissions?.Distinct().ToList();

        return permissions;
    }

    /// <summary>
    /// Splits on ';' and drops empty pieces before trimming. For example, " a; b;;" gives
    /// ["a","b"], but "a; ;b" keeps a blank middle entry.
    /// </summary>
    private static string[] LoadStringArray(string value)
    {
        return value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
    }
}
