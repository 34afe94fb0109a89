/*
 * Sets everything up in OnStartup in a fixed order: logging first, then the services, then the
 * named views, then the shell window, then the first navigation. OnExit disposes the SDK and shuts
 * down the log. Services that share state are registered as single instances or singletons, while
 * the views are built fresh on each resolve.
 */
using System;
using System.IO;
using System.Windows;
using Mystique.Infrastructure.MystiqueSettings;
using Mystique.Infrastructure.Startup;
using Mystique.Navigation;
using Mystique.Storage.Sdk;
using Mystique.Vpn;
using NLog;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using TouchVPN.Screen;
using TouchVPN.Screen.Dialogs;
using TouchVPN.Screen.SplitTunneling;
using UnifiedSDK;
using UnifiedSDK.Core.RPC;
using Unity;

namespace TouchVPN
{
    /// <summary>
    /// Start: the Unity container with the services and the screens (registered for navigation and
    /// dialogs under their names), then the shell window, whose shell region shows MainScreen and
    /// MainScreen's main region the home screen. The VPN is driven through UnifiedSDK.Service on its
    /// default pipes; settings and the log live in %LOCALAPPDATA%\TouchVPN.
    /// </summary>
    public partial class App : Application
    {
        private const string ApplicationName = "TouchVPN";

        private UnityContainer container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationName);
            // Logging is configured before the container exists, so the logger registered below
            // writes to this file.
            LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteToFile(Path.Combine(dataFolder, ApplicationName + ".log")));

            container = new UnityContainer();
            // Components that ask for IContainerProvider get a wrapper over this same container.
            container.RegisterInstance<IContainerProvider>(new UnityContainerExtension(container));
            container.RegisterInstance<ILogger>(LogManager.GetLogger(ApplicationName));
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            container.RegisterType<IDialogWindow, DialogWindow>();
            container.RegisterSingleton<INavigationService, NavigationService>();

            // One provider backs both ISettingsProvider and LocationStorage, so both work through
            // the same settings file object.
            var settingsProvider = new SettingsProvider(Path.Combine(dataFolder, "settings.json"));
            container.RegisterInstance<ISettingsProvider>(settingsProvider);
            container.RegisterInstance<ILocationStorage>(new LocationStorage(settingsProvider));
            container.RegisterInstance<IStartupProvider>(new RegistryStartupProvider(ApplicationName, Environment.ProcessPath));
            // A single SDK instance is used, and OnExit disposes it.
            container.RegisterInstance(new SDK(PipeOptions.CreateDefault()));
            container.RegisterSingleton<IVpnConnectionService, VpnConnectionService>();

            RegisterView<MainScreen>();
            RegisterView<HomeScreen>();
            RegisterView<SettingsScreen>();
            RegisterView<SplitTunnelingSelectionScreen>();
            RegisterView<PersonalDataAgreementScreen>();
            RegisterView<AddDomainDialog>();
            RegisterView<DeleteDomainDialog>();

            // Unity fills the [Dependency] ShellViewModel while building the window. The region
            // manager is attached before navigation so that the shell's regions can be found.
            var shell = container.Resolve<ShellWindow>();
            RegionManager.SetRegionManager(shell, container.Resolve<IRegionManager>());
            MainWindow = shell;
            shell.Show();

            var navigationService = container.Resolve<INavigationService>();
            // The shell region goes first because the main region lives inside MainScreen.
            navigationService.NavigateShellRegion<MainScreen>();
            navigationService.NavigateMainRegion<HomeScreen>();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null check covers an exit before OnStartup has built the container.
            container?.Resolve<SDK>().Dispose();
            LogManager.Shutdown();
            base.OnExit(e);
        }

        private void RegisterView<TView>()
        {
            // Each view is keyed by its type name, for example "HomeScreen". With no lifetime
            // given, every navigation creates a new instance.
            container.RegisterType(typeof(object), typeof(TView), typeof(TView).Name);
        }
    }
}
