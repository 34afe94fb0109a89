// The application (no file held its start): creates the Unity container with the client's services,
// the screens (registered for region navigation under their type names) and the launch strategies,
// then runs the strategy chain, which shows the main window first and ends with the main screen.
// The VPN is driven through UnifiedSDK.Service on its default pipes; the settings file and the log
// are in %LOCALAPPDATA%\Velbelor.
using System;
using System.IO;
using System.Windows;
using CommonServiceLocator;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Settings;
using Foundation.Sdk;
using Foundation.Sdk.Features;
using Foundation.Tracking;
using NLog;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using UnifiedSDK;
using UnifiedSDK.Core.RPC;
using Unity;
using Unity.Resolution;
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.Services;
using Velbelor.Client.Interface.Trial;
using Velbelor.Client.Interface.ViewModels;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Diagnostics;
using Velbelor.Client.Interface.Views.Dialogs;
using Velbelor.Client.Interface.Views.Dialogs.Info;
using Velbelor.Client.Interface.Views.Purchase;
using Velbelor.Client.Interface.Views.Settings;
using Velbelor.Client.Interface.Views.SignIn;
using Velbelor.Client.Interface.Windows;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Events.MainWindow;
using Vpn.Client.Interface.Services;
using Vpn.Client.Interface.Views;
using Vpn.Client.Rpc;
using Vpn.Client.Services.ActiveTunnelConnections;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.ConnectOnAppLaunch;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.FirstRun;
using Vpn.Client.Services.GoogleSignIn;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.NetworkAvailability;
using Vpn.Client.Services.PrivacyPolicyUpdate;
using Vpn.Client.Services.Promotion;
using Vpn.Client.Services.Sdk;
using Vpn.Client.Services.Settings;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Support;
using Vpn.Client.Services.Survey;
using Vpn.Client.Services.UpdateWall;
using Vpn.Client.Services.UserIP;
using Vpn.Client.Services.UserSettings;
using Vpn.Client.Services.VirtualLocation;
using Foundation.Rpc.Client;

namespace Velbelor.Client.Interface
{
    public partial class App : Application
    {
        /// <summary>
        /// The name is used as the folder under local application data, as the log file name, as
        /// the product name for ProductInstance, and as the name handed to WindowsStartup.
        /// </summary>
        private const string ApplicationName = "Velbelor";

        /// <summary>
        /// The container is set only in OnStartup. OnExit reaches it through ?. so that an exit
        /// before startup has built it skips the tray and SDK steps.
        /// </summary>
        private UnityContainer container;

        /// <summary>
        /// The order below matters: everything is registered before the locator is set and before
        /// anything is resolved for use. The window events are joined before the launch chain runs.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Velbelor.log and settings.json share this folder.
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationName);
            // The log is configured before the container exists, so any service created afterwards
            // writes to this file.
            LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteToFile(Path.Combine(dataFolder, ApplicationName + ".log")));

            container = new UnityContainer();
            // Infrastructure comes first because RegisterServices already resolves the launch
            // strategies while it builds the chain, so the store, event aggregator and dialog
            // services they may need must be registered by then.
            RegisterInfrastructure(Path.Combine(dataFolder, "settings.json"));
            RegisterServices();
            RegisterViews();
            // The locator is set only after every registration, so code that looks services up
            // through ServiceLocator sees the complete container.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            // This is a static property of the view model class, filled before the shell is
            // resolved so that view models created from here on can read it.
            SelectVirtualLocationViewModel.CountryNameResolver = container.Resolve<ICountryNameResolver>();

            // Shell is registered as a singleton, so this window is the same one the event
            // handlers in JoinMainWindowEvents show, hide and activate.
            var shell = container.Resolve<Shell>();
            MainWindow = shell;
            // With explicit shutdown, closing or hiding the window does not end the process. Only
            // the Shutdown calls subscribed in JoinMainWindowEvents do, which lets the application
            // stay in the tray.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Prism events reach only existing subscribers, so these are joined before the chain
            // runs and can publish show requests.
            JoinMainWindowEvents(shell);
            shell.ViewModel.NotifyIconViewModel.InitializeTray();
            container.Resolve<UpdateWallPresenter>().Initialize();
            // The object is created only for what its constructor does with the user settings
            // service, the product name and the executable path; the instance is not kept.
            new WindowsStartup(container.Resolve<IUserSettingsService>(), ApplicationName, Environment.ProcessPath);

            // The update-wall step asks for the wall: its first answer is read before the chain runs.
            await container.Resolve<UpdateWallService>().InitializeAsync();
            // This resolves the chain instance registered at the end of RegisterServices; its head
            // is ShowMainWindowLaunchStrategy, the last one wrapped.
            container.Resolve<IApplicationLaunchStrategy>().Execute();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The tray icon leaves the notification area with the application.
            container?.Resolve<IEventAggregator>().GetEvent<HideNotifyIconEvent>().Publish();
            // The SDK was registered as an instance, so this disposes the same object created in
            // RegisterServices.
            container?.Resolve<SDK>().Dispose();
            // The log is shut down after the SDK is disposed, so messages written during disposal
            // are still flushed to the file.
            LogManager.Shutdown();
            base.OnExit(e);
        }

        private void RegisterInfrastructure(string settingsPath)
        {
            // This one store is shared: it is registered as an instance and also passed directly
            // to ProductInstance, FirstRunService and SettingsDataContainer, so all of them read
            // and write the same settings.json.
            var store = new JsonSettingsStore(settingsPath);
            container.RegisterInstance(store);
            // Prism's container provider wraps this same Unity container rather than a second one.
            container.RegisterInstance<IContainerProvider>(new UnityContainerExtension(container));
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<INavigationService, NavigationService>();
            container.RegisterSingleton<IRegionService, RegionService>();
            container.RegisterSingleton<IDialogService, DialogService>();
            container.RegisterSingleton<IConfirmationDialogService, ConfirmationDialogService>();
            container.RegisterSingleton<IAlertService, VelbelorAlertService>();
            container.RegisterSingleton<IErrorNotificationService, ErrorNotificationService>();
            container.RegisterInstance<IProductInstance>(new ProductInstance(ApplicationName, typeof(App).Assembly, store));
            // The first-run service is given this assembly's version along with the shared store.
            container.RegisterInstance<IFirstRunService>(new FirstRunService(store, typeof(App).Assembly.GetName().Version));
            container.RegisterInstance<IDataContainer>(new SettingsDataContainer(store));
            container.RegisterSingleton<IRegistryDataContainerFactory, RegistryDataContainerFactory>();
            // A single LogEventTracker serves both tracker interfaces. The factories resolve the
            // singleton instead of creating a tracker for each interface.
            container.RegisterSingleton<LogEventTracker>();
            container.RegisterFactory<IEventTracker>(c => c.Resolve<LogEventTracker>());
            container.RegisterFactory<IMetaEventTracker>(c => c.Resolve<LogEventTracker>());
            container.RegisterSingleton<IAnalyticsService, AnalyticsService>();
        }

        private void RegisterServices()
        {
            // The SDK is created right away with the default pipe options.
            container.RegisterInstance(new SDK(PipeOptions.CreateDefault()));
            container.RegisterSingleton<VpnSession>();
            // IServiceCommunication resolves to the same VpnSession singleton.
            container.RegisterFactory<IServiceCommunication>(c => c.Resolve<VpnSession>());
            container.RegisterSingleton<ConfigurationSections>();
            container.RegisterSingleton<ISettingsService, SettingsService>();
            container.RegisterSingleton<IApplicationSettingsService, ApplicationSettingsService>();
            container.RegisterSingleton<IUserSettingsService, UserSettingsService>();
            container.RegisterSingleton<IVirtualLocationService, VirtualLocationService>();
            container.RegisterSingleton<ICountryNameResolver, CountryNameResolver>();

            // The one VpnConnectionService stands behind IConnectionStateInfo and
            // IReconnectService, and is the inner service of the IConnectionService decorator
            // below.
            container.RegisterSingleton<VpnConnectionService>();
            container.RegisterFactory<IConnectionStateInfo>(c => c.Resolve<VpnConnectionService>());
            container.RegisterFactory<IReconnectService>(c => c.Resolve<VpnConnectionService>());
            // A single TrafficService answers both the bandwidth and the daily bandwidth
            // interfaces.
            container.RegisterSingleton<TrafficService>();
            container.RegisterFactory<IBandwidthService>(c => c.Resolve<TrafficService>());
            container.RegisterFactory<IDailyBandwidthService>(c => c.Resolve<TrafficService>());
            // Callers of IConnectionService get the bandwidth-limit decorator, not
            // VpnConnectionService itself. The decorator receives that same singleton twice, as
            // the inner service and as state info. FactoryLifetime.Singleton builds the decorator
            // once.
            container.RegisterFactory<IConnectionService>(
                c => new BandwidthLimitConnectionServiceDecorator(c.Resolve<VpnConnectionService>(), c.Resolve<IBandwidthService>(), c.Resolve<IConnectionStateInfo>()),
                FactoryLifetime.Singleton);
            container.RegisterSingleton<IConnectOnAppStartService, ConnectOnAppStartService>();
            container.RegisterSingleton<IServiceManagement, ServiceManagement>();
            container.RegisterSingleton<IActiveTunnelConnectionsChecker, ActiveTunnelConnectionsChecker>();
            container.RegisterSingleton<INetworkAvailabilityChecker, NetworkAvailabilityChecker>();
            container.RegisterSingleton<IUserIPInformationService, UserIPInformationService>();
            container.RegisterSingleton<IBrowserService, BrowserService>();
            container.RegisterSingleton<IExternalLinkCatalog, DefaultExternalLinkCatalog>();
            container.RegisterSingleton<IFeatureManager, FeatureManager>();

            // One SubscriptionService answers both IUserService and ISubscriptionService.
            container.RegisterSingleton<SubscriptionService>();
            container.RegisterFactory<IUserService>(c => c.Resolve<SubscriptionService>());
            container.RegisterFactory<ISubscriptionService>(c => c.Resolve<SubscriptionService>());
            container.RegisterSingleton<IDefaultProductsProvider, VelbelorDefaultProductsProvider>();
            container.RegisterSingleton<ILinkingService, LinkingService>();
            container.RegisterSingleton<IGoogleSignInService, GoogleSignInService>();
            container.RegisterSingleton<IPromotionService, PromotionService>();
            container.RegisterSingleton<ISurveyService, SurveyService>();
            container.RegisterSingleton<ISupportService, SupportService>();
            // IUpdateWallService resolves to the same UpdateWallService that OnStartup
            // initializes.
            container.RegisterSingleton<UpdateWallService>();
            container.RegisterFactory<IUpdateWallService>(c => c.Resolve<UpdateWallService>());
            container.RegisterSingleton<IPrivacyPolicyUpdateService, PrivacyPolicyUpdateService>();
            container.RegisterSingleton<ITrialController, TrialController>();
            container.RegisterSingleton<UpdateWallPresenter>();

            // One chain: each strategy that stops hands over to the next once its screen is done
            // (those screens run the chain again from its head, whose passed steps then continue).
            IApplicationLaunchStrategy chain = container.Resolve<DefaultApplicationLaunchStrategy>();
            // Each call wraps the chain built so far, so the final order from the head is:
            // ShowMainWindow, UpdateWall, PrivacyPolicyUpdate, DataConsent, Onboarding,
            // FreeLocationsIntroduction, then Default. Moving a line here changes where that step
            // runs.
            chain = Chain<FreeLocationsIntroductionStrategy>(chain);
            chain = Chain<OnboardingLaunchStrategy>(chain);
            chain = Chain<DataConsentLaunchStrategy>(chain);
            chain = Chain<PrivacyPolicyUpdateLaunchStrategy>(chain);
            chain = Chain<UpdateWallLaunchStrategy>(chain);
            chain = Chain<ShowMainWindowLaunchStrategy>(chain);
            // The static type of chain is IApplicationLaunchStrategy, so the instance is
            // registered under that interface, which is what OnStartup resolves.
            container.RegisterInstance(chain);
        }

        /// <summary>
        /// The strategy's constructor parameter must be named exactly nextStrategy for the override
        /// to apply. Strategies are not registered, so each call builds a new instance.
        /// </summary>
        private IApplicationLaunchStrategy Chain<TStrategy>(IApplicationLaunchStrategy next)
            where TStrategy : IApplicationLaunchStrategy =>
            container.Resolve<TStrategy>(new ParameterOverride("nextStrategy", next));

        private void RegisterViews()
        {
            // Only Shell is a singleton. Views registered with RegisterType have no lifetime
            // manager, so every resolve creates a new view.
            container.RegisterSingleton<Shell>();
            RegisterView<MainView>();
            RegisterView<AccountView>();
            RegisterView<SupportView>();
            RegisterView<SelectVirtualLocationView>();
            RegisterView<OnboardingView>();
            RegisterView<DataConsentView>();
            RegisterView<PrivacyPolicyUpdateView>();
            RegisterView<FreeLocationsIntroductionView>();
            RegisterView<UpdateWallView>();
            RegisterView<LocalUpdateWallView>();
            RegisterView<BadRatingView>();
            RegisterView<StripeWebView>();
            RegisterView<SignInView>();
            RegisterView<EmailSignInView>();
            RegisterView<LinkingView>();
            RegisterView<SettingsTabView>();
            RegisterView<SettingsMainView>();
            RegisterView<SpecialFeaturesView>();
            RegisterView<SplitTunnelingSelectionView>();
            RegisterView<DebugView>();
            RegisterView<AddDomainDialog>();
            RegisterView<DeleteDomainDialog>();
            RegisterView<BandwidthLimitDialog>();
            RegisterView<RatingDialog>();
            RegisterView<ReconnectDialog>();
            RegisterView<SignOutDialog>();
            RegisterView<LocationInfoDialog>();
            RegisterView<ConfirmationDialog>();
            RegisterView<ErrorAlert>();
            RegisterView<SuccessAlert>();
            RegisterView<ActionErrorAlert>();

            // The debug screen names two views otherwise.
            container.RegisterType<object, OnboardingView>("Onboarding");
            container.RegisterType<object, SettingsTabView>("SettingsView");
        }

        /// <summary>
        /// Views are registered as object under the short type name without its namespace, which is
        /// the name region navigation resolves. Each view class name must therefore be unique.
        /// </summary>
        private void RegisterView<TView>() => container.RegisterType<object, TView>(typeof(TView).Name);

        private void JoinMainWindowEvents(Shell shell)
        {
            var events = container.Resolve<IEventAggregator>();
            // ThreadOption.UIThread runs the handler on the UI thread even when the event is
            // published from a background thread, which the window calls require.
            events.GetEvent<ShowAndActivateMainWindowEvent>().Subscribe(() =>
            {
                shell.Show();
                shell.Activate();
            }, ThreadOption.UIThread);
            events.GetEvent<SwitchMainWindowVisibilityEvent>().Subscribe(() =>
            {
                // When the window is visible it is hidden; otherwise it is shown and also
                // activated so it comes to the front.
                if (shell.IsVisible)
                {
                    shell.Hide();
                }
                else
                {
                    shell.Show();
                    shell.Activate();
                }
            }, ThreadOption.UIThread);
            // Both events end the application explicitly, because with OnExplicitShutdown closing
            // the window alone would leave the process running.
            events.GetEvent<MainWindowClosedEvent>().Subscribe(() => Shutdown(), ThreadOption.UIThread);
            events.GetEvent<ApplicationExitEvent>().Subscribe(() => Shutdown(), ThreadOption.UIThread);
        }
    }
}
