/*
 * Validates service start-up parameters (URIs, an application version, executable paths) and
 * manages the NLog configuration for the service's log file. Incoming log levels are mapped
 * between Microsoft.Extensions.Logging and NLog levels in both directions. GetNlogConfig and
 * GetInstallerNlogConfig add a file target, named after the log file's name, to the global NLog
 * configuration or to a fresh one. GetCurrentLogLevel and ConfigureLogLevel later find that target
 * again by the same name in LogManager.Configuration, so they only work once that configuration is
 * active. GetServiceName asks WMI which Windows service this process is running as.
 */
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Exceptions;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using Environment = System.Environment;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using NLogLevel = NLog.LogLevel;

namespace UnifiedSDK.Service;

internal static class Helpers
{
	/// <summary>
	/// Collects every failure instead of stopping at the first one, so the caller gets one
	/// AggregateUriValidationException listing all bad entries. Validation errors from
	/// HttpClientManager are kept as they are; any other exception, such as a UriFormatException
	/// from the constructor, is wrapped with the offending string.
	/// </summary>
	internal static ReadOnlyCollection<Uri> ParseAndValidateUris(IEnumerable<string> uris, string parameterName)
	{
		List<Uri> parsedUris = new();
		List<Exception> exceptions = new();
		foreach (var uriString in uris)
		{
			try
			{
				var parsedUri = new Uri(uriString);
				parsedUris.Add(parsedUri);
				HttpClientManager.ValidateUri(parsedUri);
			}
			catch (UriValidationException e)
			{
				exceptions.Add(e);
			}
			catch (Exception e)
			{
				exceptions.Add(new UriValidationException(uriString, "Uri parsing failed: " + e.Message, e));
			}
		}

		if (exceptions.Count != 0)
		{
			throw new AggregateUriValidationException($"One or more uris has invalid format. (parameter '{parameterName}')", exceptions);
		}

		return parsedUris.AsReadOnly();
	}

	internal static Version ParseAndValidateAppVersion(string appVersionString)
	{
		// For example "1.2.3" parses, but "1.2.x" or an empty string throws ArgumentException here
		// before any further check runs.
		if (!Version.TryParse(appVersionString, out var appVersion))
		{
			throw new ArgumentException("Invalid AppVersion parameter value: '" + appVersionString + "'. Failed to parse version.");
		}

		// Parsing alone is not enough: the version must also pass Int32VersionSerializer's check
		// that it fits its Int32 representation.
		Int32VersionSerializer.ValidateForInt32Representation(appVersion);
		return appVersion;
	}

	internal static void ValidateProcessPaths(List<string> processPaths)
	{
		// Checks run in order per path and throw on the first failure, so a later bad path is only
		// reported once the earlier ones are fixed.
		foreach (var processPath in processPaths)
		{
			if (string.IsNullOrEmpty(processPath))
			{
				throw new ArgumentException("Path to the process file cannot be empty.");
			}

			if (!Path.IsPathFullyQualified(processPath))
			{
				throw new ArgumentException("Firewall modules require full path to the process file to be specified. Invalid path: " + processPath);
			}

			if (!File.Exists(processPath))
			{
				throw new ArgumentException("Process file does not exist. Process file path: " + processPath);
			}
		}
	}

	internal static NLogLevel ToNLog(this LogLevel level)
	{
		// Any value outside the named levels falls back to Trace, the most verbose NLog level,
		// rather than throwing.
		return level switch
		{
			LogLevel.None => NLogLevel.Off,
			LogLevel.Critical => NLogLevel.Fatal,
			LogLevel.Error => NLogLevel.Error,
			LogLevel.Warning => NLogLevel.Warn,
			LogLevel.Information => NLogLevel.Info,
			LogLevel.Debug => NLogLevel.Debug,
			LogLevel.Trace => NLogLevel.Trace,
			_ => NLogLevel.Trace
		};
	}

	internal static Core.Model.Enums.LogLevel FromNLog(this NLogLevel level)
	{
		// NLog levels are objects, so each arm compares with == in a guard instead of a constant
		// pattern; a level outside these seven throws.
		return level switch
		{
			var l when l == NLogLevel.Off => Core.Model.Enums.LogLevel.None,
			var l when l == NLogLevel.Fatal => Core.Model.Enums.LogLevel.Critical,
			var l when l == NLogLevel.Error => Core.Model.Enums.LogLevel.Error,
			var l when l == NLogLevel.Warn => Core.Model.Enums.LogLevel.Warning,
			var l when l == NLogLevel.Info => Core.Model.Enums.LogLevel.Information,
			var l when l == NLogLevel.Debug => Core.Model.Enums.LogLevel.Debug,
			var l when l == NLogLevel.Trace => Core.Model.Enums.LogLevel.Trace,
			_ => throw new ArgumentOutOfRangeException($"Unexpected Nlog log level: '{level}'. Failed to parse to Core.Model.Enums.LogLevel."),
		};
	}

	internal static string? GetServiceName()
	{
		string? serviceName = null;
		// The first WMI query matches the service whose recorded ProcessId equals this process; if
		// several rows match, the last one's name wins.
		var currentPid = Environment.ProcessId;
		var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_Service WHERE ProcessId = {currentPid}");
		// This is service from Unified SDK, but we need to check whether the service is run under expected name
		// That's what we can do when we get PID of current process from Environment and find service name in the WMI database
		using (searcher)
		{
			foreach (var service in searcher.Get().Cast<ManagementObject>())
			{
				serviceName = service["Name"].ToString();
			}
		}

		// Don't have any information in DB (Maybe the service isn't run by Windows Services manager)
		// That's what we can do when compare full path of current process from Environment with service path
		if (serviceName == null)
		{
			// Backslashes and single quotes in the executable path are escaped for the WQL LIKE
			// literal, and the trailing % lets the stored PathName carry quotes or arguments after
			// the path.
			searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service WHERE PathName LIKE '" + Environment.ProcessPath?.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("'", "\\'", StringComparison.Ordinal) + "%'");
			using (searcher)
			{
				foreach (var service in searcher.Get().Cast<ManagementObject>())
				{
					var name = service["Name"].ToString();
					using var controller = new System.ServiceProcess.ServiceController(name);
					var serviceStatus = controller.Status;
					// Among services whose path matches, only one that is still StartPending is
					// taken as this process; if none is, the method returns null.
					if (serviceStatus == System.ServiceProcess.ServiceControllerStatus.StartPending)
					{
						serviceName = name;
					}
				}
			}
		}

		return serviceName;
	}

	internal static LoggingConfiguration GetNlogConfig(LogLevel logLevel, string logFilePath, string archiveDir = "archives", string layout = "${longdate} | ${level:uppercase=true} | ${logger} | ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10}")
	{
		ArgumentNullException.ThrowIfNull(logFilePath);

		logFilePath = Path.GetFullPath(logFilePath);
		string logFileName = Path.GetFileName(logFilePath);
		// Builds on the global configuration when one exists, so targets added by earlier calls
		// are kept.
		LoggingConfiguration config = LogManager.Configuration ?? CreatetNlogConfig();

		// A target with this file name already present means the file is already configured; the
		// config is returned unchanged and logLevel is ignored.
		if (config.ConfiguredNamedTargets.Where(allTarget => allTarget.Name == logFileName).Any())
		{
			return config;
		}

		// Default log file target
		var dirPath = Path.GetDirectoryName(logFilePath);

		if (!Directory.Exists(dirPath))
		{
			Directory.CreateDirectory(dirPath);
		}

		// For "C:\logs\svc.log" the target is named "svc.log", and daily archives go to
		// "C:\logs\archives\svc_{#}.log" with rolling numbers, keeping at most 7 files.
		var defaultFileTarget = new FileTarget
		{
			Name = logFileName,
			FileName = logFilePath,
			Layout = layout,
			ArchiveFileName = Path.Combine(dirPath, archiveDir, Path.GetFileNameWithoutExtension(logFileName) + "_{#}.log"),
			ArchiveEvery = FileArchivePeriod.Day,
			ArchiveNumbering = ArchiveNumberingMode.Rolling,
			MaxArchiveFiles = 7,
			ConcurrentWrites = true
		};

		config.AddTarget(defaultFileTarget.Name, defaultFileTarget);

		// One rule sends every logger ("*") at logLevel and above to the file target.
		LoggingRule? rule2 = new LoggingRule("*", Helpers.ToNLog(logLevel), defaultFileTarget);
		config.LoggingRules.Add(rule2);

		return config;
	}

	internal static LoggingConfiguration GetInstallerNlogConfig(string logFilePath, string layout = "${longdate} | ${level:uppercase=true:padding=-5} | ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10}")
	{
		ArgumentNullException.ThrowIfNull(logFilePath);

		logFilePath = Path.GetFullPath(logFilePath);
		string logFileName = Path.GetFileName(logFilePath);
		LoggingConfiguration config = LogManager.Configuration ?? CreatetNlogConfig();

		if (config.ConfiguredNamedTargets.Where(allTarget => allTarget.Name == logFileName).Any())
		{
			return config;
		}

		var dirPath = Path.GetDirectoryName(logFilePath);

		if (!Directory.Exists(dirPath))
		{
			Directory.CreateDirectory(dirPath);
		}

		var defaultFileTarget = new FileTarget
		{
			Name = logFileName,
			FileName = logFilePath,
			Layout = layout,
			ConcurrentWrites = true
		};

		config.AddTarget(defaultFileTarget.Name, defaultFileTarget);
		// Installer logs record every level and have no archiving, unlike the service log.
		config.AddRuleForAllLevels(defaultFileTarget.Name, "*");

		return config;
	}

	internal static Core.Model.Enums.LogLevel GetCurrentLogLevel(string logFilePath)
	{
		ArgumentNullException.ThrowIfNull(logFilePath);

		LoggingConfiguration config = LogManager.Configuration;
		logFilePath = Path.GetFullPath(logFilePath);
		string logFileName = Path.GetFileName(logFilePath);
		NLogLevel? currentLogLevel = null;

		if (config == null)
		{
			throw new InvalidOperationException("Failed to get the current log level for SDK service. LogManager is not configured.");
		}

		if (!config.ConfiguredNamedTargets.Where(allTarget => allTarget.Name == logFileName).Any())
		{
			throw new InvalidOperationException("Failed to get the current log level for SDK service. LogManager is not configured for the target '" + logFileName + "'.");
		}

		// Only rules writing to the named file target count; rules for other targets do not affect
		// the result.
		var fileRules = config.LoggingRules.Where(r => r.Targets.Any(t => t.Name == logFileName)).ToList();

		if (fileRules.Count == 0)
		{
			throw new InvalidOperationException("Failed to get the current log level for SDK service. No LoggingRules configured for the target '" + logFileName + "'.");
		}

		foreach (LoggingRule rule in fileRules)
		{
			// Keeps the lowest minimum level over all matching rules, since that is the most
			// verbose level reaching the file; for rules starting at Info and Debug the result is
			// Debug.
			currentLogLevel = currentLogLevel == null || currentLogLevel > rule.Levels.Min()
							  ? rule.Levels.Min()
							  : currentLogLevel;
		}

		if (currentLogLevel == null)
		{
			currentLogLevel = NLogLevel.Off;
		}

		return currentLogLevel.FromNLog();
	}

	internal static void ConfigureLogLevel(string logFilePath, Core.Model.Enums.LogLevel logLevel)
	{
		ArgumentNullException.ThrowIfNull(logFilePath);
		LoggingConfiguration config = LogManager.Configuration;
		logFilePath = Path.GetFullPath(logFilePath);
		string logFileName = Path.GetFileName(logFilePath);

		if (config == null)
		{
			throw new InvalidOperationException("Failed to configure log level for SDK service. LogManager is not configured.");
		}

		if (!config.ConfiguredNamedTargets.Where(allTarget => allTarget.Name == logFileName).Any())
		{
			throw new InvalidOperationException("Failed to configure log level for SDK service. LogManager is not configured for the target '" + logFileName + "'.");
		}

		var fileRules = config.LoggingRules.Where(r => r.Targets.Any(t => t.Name == logFileName)).ToList();

		if (fileRules.Count == 0)
		{
			throw new InvalidOperationException("Failed to configure log level for SDK service. No LoggingRules configured for the target '" + logFileName + "'.");
		}

		foreach (LoggingRule rule in fileRules)
		{
			if (logLevel == Core.Model.Enums.LogLevel.None)
			{
				// None turns the rule off by giving the same level as both minimum and maximum;
				// any other level enables everything from it up to Fatal.
				rule.SetLoggingLevels(logLevel.ToNlog(), logLevel.ToNlog());
			}
			else
			{
				rule.SetLoggingLevels(logLevel.ToNlog(), NLogLevel.Fatal);
			}
		}

		// Pushes the changed rules into loggers that were created before the change.
		LogManager.ReconfigExistingLoggers();
	}

	private static LoggingConfiguration CreatetNlogConfig()
	{
		LoggingConfiguration config = new LoggingConfiguration();
		// Registers NLog extension items defined in this assembly so the new configuration can
		// resolve them.
		ConfigurationItemFactory.Default.RegisterItemsFromAssembly(Assembly.GetExecutingAssembly());

		return config;
	}
}
