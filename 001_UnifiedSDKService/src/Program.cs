/*
 * Entry point of the SDK service executable, which runs in one of three modes chosen by
 * command-line options. Install or configure writes a service configuration file, and with install
 * it also replaces the Windows service. Uninstall removes a named service. Run loads the
 * configuration file and hosts the worker and RPC pipe components as a Windows service until
 * shutdown. The static logger is only set after the host is built, so errors logged before then
 * are dropped.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Extensions.Logging;
using System;
using System.IO;
using System.Net;
using UnifiedSDK.Service.CommandLine;
using UnifiedSDK.Service.Model;
using UnifiedSDK.Service.Model.RPC;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService;
using UnifiedSDK.Tunnel.Model.Extensions;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace UnifiedSDK.Service;

[global::System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
internal static class Program
{
	private static ILogger? logger = null;

	/// <summary>
	/// Exit code 0 means success or help shown, and 1 means bad command-line options; any other
	/// exception prints its details, is logged, and then ends the process through FailFast.
	/// </summary>
	public static int Main(string[] args)
	{
		try
		{
			MainCore(args);
			return 0;
		}
		catch (InvalidCommandLineConfigurationException e)
		{
			Console.Error.WriteLine($"Invalid command line configuration: {e.Message}");
			ServiceInstaller.LogMessage("Invalid command line configuration: " + e.Message);
			return 1;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e.ToString());
			ServiceInstaller.LogMessage("Exception occurred: " + e.Message);
			Environment.FailFast("Unhandled error occurred", e);
			return 1;
		}
	}

	private static void MainCore(string[] args)
	{
		var cmdLineConfLoader = new CommandLineConfigurationLoader<CommandLineConfiguration>();

		var commandLineConfiguration = cmdLineConfLoader.Load(args, out bool displayHelp);

		if (displayHelp)
		{
			Console.WriteLine(cmdLineConfLoader.GetHelpText(Path.GetFileName(Environment.ProcessPath ?? AppDomain.CurrentDomain.FriendlyName)));
			return;
		}

		var configurationValidation = commandLineConfiguration.Validate();

		if (!configurationValidation.IsValid)
		{
			throw new InvalidCommandLineConfigurationException(string.Join(Environment.NewLine, configurationValidation.Errors));
		}

		// Install or a config file path takes priority over uninstall, which takes priority over
		// run; with none of them the options are rejected.
		if (commandLineConfiguration.InstallService != null || commandLineConfiguration.ServiceConfigurationFilePath != null)
		{
			InitializeInstallerLogger("Install", commandLineConfiguration.InstallerLogFolderPath);
			InstallOrConfigure(commandLineConfiguration);
		}
		else if (commandLineConfiguration.UninstallService != null)
		{
			InitializeInstallerLogger("Uninstall", commandLineConfiguration.InstallerLogFolderPath);
			ServiceInstaller.UninstallService(commandLineConfiguration.UninstallService);
		}
		else if (commandLineConfiguration.RunService != null)
		{
			Run(args, commandLineConfiguration.RunService);
		}
		else
		{
			throw new InvalidOperationException("Invalid command line configuration.");
		}
	}

	private static void InstallOrConfigure(CommandLineConfiguration commandLineConfiguration)
	{
		// Resolved before anything is written, so install and configure-only use the same path.
		var configFilePath = GetConfigFilePath(commandLineConfiguration);

		var serviceCfg = new ServiceConfiguration();
		serviceCfg.LoadCommandLineParameters(commandLineConfiguration);

		if (commandLineConfiguration.InstallService != null)
		{
			// This will avoid new service install over the old one
			ServiceInstaller.LogMessage("Attempting to uninstall previous version of service.");
			ServiceInstaller.UninstallService(commandLineConfiguration.InstallService);
		}

		// The configuration is saved after the old service is removed and before the new one is
		// installed, which receives the path to this file.
		ServiceConfigurationStorageAccessor.Save(configFilePath, serviceCfg);

		if (commandLineConfiguration.InstallService != null)
		{
			// Interactive-user permissions are off unless the option was given.
			ServiceInstaller.InstallService(commandLineConfiguration.InstallService, configFilePath, commandLineConfiguration.SetServicePermissionsForInteractiveUser ?? false);
		}
	}

	private static string GetConfigFilePath(CommandLineConfiguration commandLineConfiguration)
	{
		// CommandLineConfiguration.ServiceConfigurationFilePath has priority
		if (commandLineConfiguration.ServiceConfigurationFilePath != null)
		{
			return commandLineConfiguration.ServiceConfigurationFilePath;
		}

		// Without an explicit file, the default file sits under the given data path or, failing
		// that, the default data path.
		return ServiceConfiguration.GetDefaultConfigFilePath(
			commandLineConfiguration.ServiceDataPath ??
			ServiceConfiguration.DefaultServiceDataPath);
	}

	private static void Run(string[] args, string configFilePath)
	{
		var serviceCfg = ServiceConfigurationStorageAccessor.Load(configFilePath);

		// Only logs the exception; logging works only after CreateHost has set the static logger.
		AppDomain.CurrentDomain.UnhandledException += UnhandledExceptions;

		// Service client requires Tls 1.2
		ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

		using (var host = CreateHost(args, serviceCfg))
		{
			try
			{
				SdkProvider.SetQuirk(serviceCfg.QuirkFile);
				SdkProvider.Configuration.SetApplicationCommonDataPath(serviceCfg.ServiceDataPath); // must set before PG dirs are created
				SdkProvider.Configuration.SetBinaryToolsDirectoryLayout(serviceCfg.BinaryToolsSubdirectory); // must set before PG dirs are created
				SdkProvider.Configuration.NetFilterDriverName = serviceCfg.NetFilterDriverName;
				SdkProvider.ConfigureDllSearchPath();
			}
			catch (Exception e)
			{
				// The static logger already exists here because CreateHost ran first; the
				// exception is rethrown so Main can report it.
				logger?.LogError(e, "SDK initialization failed");
				throw;
			}

			// Blocks the entry thread until the host stops; the host is disposed after that.
			host.RunAsync()
				.GetAwaiter()
				.GetResult();
		}
	}

	private static IHost CreateHost(string[] args, ServiceConfiguration serviceCfg)
	{
		var host = Host.CreateDefaultBuilder(args)
			.ConfigureServices(services =>
			{
				// Singletons share one instance across the service, while transient pipes and
				// providers are created anew for each request from the container.
				services.AddHostedService<Worker>();
				services.AddSingleton(serviceCfg);
				services.AddSingleton<PipeProvider>();
				services.AddTransient<PipeServer>();
				services.AddTransient<EventPipe>();
				services.AddSingleton<ControllerProvider>();
				services.AddSingleton<PipeClientSecurityValidator>();
				services.AddSingleton<RemoteConfigurationService>();

				services.AddTransient<ControllerMethodsProvider>();
				services.AddTransient<MethodProvider>();

				// register all controllers annotated with ServiceControllerAttribute
				ControllerProvider.RegisterControllers(services);

				// Tunnel service might not stop gracefully on main service exit, so shorten wait as much as possible
				services.Configure<HostOptions>(opts => opts.ShutdownTimeout = TimeSpan.FromSeconds(30 /* seconds */));
			})
			.UseWindowsService()
			.ConfigureLogging(logger =>
			{
				logger.ClearProviders();
				// Stops NLog from throwing when logging fails.
				LogManager.ThrowExceptions = false;

				// The file target uses the service's configured log file and level, so
				// GetCurrentLogLevel and ConfigureLogLevel can later find it by that file's name.
				logger.AddNLog(Helpers.GetNlogConfig(serviceCfg.LogLevel.ToMS(), serviceCfg.LogFilePath, layout: "${longdate} | ${level:uppercase=true} | ${logger} | ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10}"));
				logger.AddConsole();
				logger.SetMinimumLevel(serviceCfg.LogLevel.ToMS());
			})
			.Build();

		// Done after Build because both need the built container's logger factory.
		SdkProvider.ConfigureLogger(host.Services.GetRequiredService<ILoggerFactory>());
		logger = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger(nameof(Program));

		return host;
	}

	private static void UnhandledExceptions(object sender, UnhandledExceptionEventArgs e)
	{
		switch (e.ExceptionObject)
		{
			// Each inner exception of an AggregateException is logged separately.
			case AggregateException ae:
				foreach (Exception ex in ae.InnerExceptions)
				{
					logger?.LogError(ex, "Unhandled exception");
				}
				break;

			case OperationCanceledException oe:
				logger?.LogError(oe, "OperationCanceled exception");
				break;

			case Exception ex:
				logger?.LogError(ex, "Unhandled exception");
				break;

			default:
				logger?.LogError("Unknown error: " + e.ExceptionObject?.ToString());
				break;
		}
	}

	private static void InitializeInstallerLogger(string mode, string? installLogPath)
	{
		// With no folder given, the installer writes no log file.
		if (string.IsNullOrEmpty(installLogPath))
		{
			return;
		}

		ServiceInstaller.InitLogger(mode, installLogPath);
	}
}
