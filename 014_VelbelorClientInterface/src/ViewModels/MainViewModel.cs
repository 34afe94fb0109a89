/*
 * Drives the main VPN screen. It mirrors the connection service's state into the connect button,
 * the character animation and the split-tunneling flag, and turns button clicks into connect or
 * disconnect calls. It also reacts to bandwidth, subscription, user and promotion events with
 * dialogs, notifications and navigation. Unity fills the services through [Dependency] properties
 * after construction, so Initialize, which subscribes the handlers and seeds the traffic values,
 * must run after injection, and Dispose detaches them again. Two single-slot semaphores allow one
 * connect and one disconnect at a time, and a one-shot timer posts a "trying to connect"
 * notification if Connecting lasts five seconds.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Velbelor.Client.Interface.Trial;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Velbelor.Client.Interface.ViewModels.Enums;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Dialogs;
using Velbelor.Client.Interface.Views.Purchase;
using Foundation.Common;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Diagnostics;
using Foundation.Rpc.Client;
using Foundation.Vpn;
using Unity;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Events.MainWindow;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.ViewModels.Enums;
using Vpn.Client.Services.ActiveTunnelConnections;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.NetworkAvailability;
using Vpn.Client.Services.Promotion;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Survey;
using Vpn.Client.Services.UserIP;
using Vpn.Client.Services.UserSettings;
using Vpn.Client.Services.VirtualLocation;

namespace Velbelor.Client.Interface.ViewModels
{
    /// <summary>
    /// The view model for the main window.
    /// </summary>
    internal sealed class MainViewModel : VelbelorPromotionViewModelBase, IDisposable
    {
        #region Private Fields

        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tried with a zero timeout in Connect, so a click while a connect is still in flight
        /// returns at once instead of queueing a second connect.
        /// </summary>
        private readonly SemaphoreSlim _connectingSemaphore;
        /// <summary>
        /// Same guard for Disconnect; a refused attempt makes Disconnect return false, which
        /// suppresses the rating dialog in the Connected branch.
        /// </summary>
        private readonly SemaphoreSlim _disconnectingSemaphore;

        private BandwidthLimitState _bandwidthState;
        /// <summary>
        /// Daily figures pushed by DailyBandwidthService; both feed IsLimitReached.
        /// </summary>
        private long _consumedTraffic;
        private long _trafficLimit;
        private IBandwidthService _bandwidthService;
        private IDailyBandwidthService _dailyBandwidthService;
        private CharacterType _characterType;
        private ConnectButtonState _connectButtonState;
        private bool _isSplitTunnelingEnabled;
        /// <summary>
        /// Created disarmed in CreateTimers, armed by TimerOn on Connecting and disarmed by
        /// TimerOff on Connected, Disconnected and before a disconnect.
        /// </summary>
        private Timer _connectingTimer;
        /// <summary>
        /// Written by OnConnectionStateChanged and read by the timer callback on a thread-pool
        /// thread, so the callback can tell whether Connecting is still current.
        /// </summary>
        private ConnectionState _connectionState;
        /// <summary>
        /// Kept so Dispose can end the MainWindowLoadedEvent subscription made in Initialize.
        /// </summary>
        private SubscriptionToken _mainWindowLoadedSubscriptionToken;
        private IUserService _userService;
        private ISurveyService _surveyService;

        private ICountryNameResolver _countryNameResolver;
        private INetworkAvailabilityChecker _networkAvailabilityChecker;

        private ITrialController _trialController;

        private IUserIPInformationService _userIPInformationService;
        private IUserSettingsService _userSettingsService;
        private IActiveTunnelConnectionsChecker _activeTunnelConnectionsChecker;

        /// <summary>
        /// Reached means consumed is at or above the limit, e.g. consumed 500 with limit 500 gives
        /// true and 499 gives false; before seeding both are 0, which also reads true.
        /// </summary>
        public bool IsLimitReached => ConsumedTraffic >= TrafficLimit;

        /// <summary>
        /// Limited only for Free users and only while the upgrade bonus is not enabled; it has no
        /// backing field, so HandleBandwidthLimitStateChanged raises its change notification by
        /// hand.
        /// </summary>
        public bool IsBandwidthLimited => BandwidthLimitState != BandwidthLimitState.UpgradeBonusEnabled && UserService.UserType == UserType.Free;

        public long ConsumedTraffic
        {
            get => _consumedTraffic;
            set
            {
                // IsLimitReached is derived from this value, so its binding is refreshed here;
                // this runs even when SetProperty saw no change.
                SetProperty(ref _consumedTraffic, value);
                RaisePropertyChanged(nameof(IsLimitReached));
            }
        }

        public long TrafficLimit
        {
            get => _trafficLimit;
            set
            {
                // Same refresh of IsLimitReached as for ConsumedTraffic, since the limit is the
                // other side of the comparison.
                SetProperty(ref _trafficLimit, value);
                RaisePropertyChanged(nameof(IsLimitReached));
            }
        }

        public BandwidthLimitState BandwidthLimitState
        {
            get => _bandwidthState;
            set => SetProperty(ref _bandwidthState, value);
        }

        /// <summary>
        /// Unity sets this after the constructor runs, so it is only usable from Initialize onward.
        /// </summary>
        [Dependency]
        internal IBandwidthService BandwidthService
        {
            get => _bandwidthService;
            set => _bandwidthService = value;
        }

        [Dependency]
        internal IDailyBandwidthService DailyBandwidthService
        {
            get => _dailyBandwidthService;
            set => _dailyBandwidthService = value;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shows the dialog for the new state, then stores it. The OptIn case compares against the
        /// previous state: going from UpgradeBonusExpired to OptIn shows the OptIn dialog, while
        /// OptIn arriving from any other state shows nothing.
        /// </summary>
        private void HandleBandwidthLimitStateChanged(object? sender, ValueEventArgs<BandwidthLimitState> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, $"[EVENT|{nameof(HandleBandwidthLimitStateChanged)}] Bandwidth limit State={e.Value}");

            switch (e.Value)
            {
                case BandwidthLimitState.OptIn:
                {
                    if (BandwidthLimitState == BandwidthLimitState.UpgradeBonusExpired)
                    {
                        DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogViewModel.CreateNavigationParameters(BandwidthLimitState.OptIn), null);
                    }

                    break;
                }

                case BandwidthLimitState.LimitReached:
                {
                    DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogViewModel.CreateNavigationParameters(BandwidthLimitState.LimitReached), null);
                    break;
                }

                case BandwidthLimitState.UpgradeWarning:
                {
                    DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogViewModel.CreateNavigationParameters(BandwidthLimitState.UpgradeWarning), null);
                    break;
                }

                case BandwidthLimitState.UpgradeBonusExpired:
                {
                    DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogViewModel.CreateNavigationParameters(BandwidthLimitState.UpgradeBonusExpired), null);
                    break;
                }

                // No dialog; storing this state below turns IsBandwidthLimited false.
                case BandwidthLimitState.UpgradeBonusEnabled:
                    break;

                default:
                {
                    Logger.Warn(CultureInfo.InvariantCulture, $"[EVENT|{nameof(HandleBandwidthLimitStateChanged)}] Unhandled BandwidthLimitState {e.Value}");
                    break;
                }
            }

            // Assigned only after the switch so that the OptIn case can still see the old value.
            BandwidthLimitState = e.Value;
            RaisePropertyChanged(nameof(IsBandwidthLimited));
        }

        private void HandleConsumedTrafficChanged(object? sender, ValueEventArgs<long> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, $"[EVENT|{nameof(HandleConsumedTrafficChanged)}] Value={e.Value}");

            ConsumedTraffic = e.Value;
        }

        private void HandleTrafficLimitChanged(object? sender, ValueEventArgs<long> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, $"[EVENT|{nameof(HandleTrafficLimitChanged)}] Value={e.Value}");

            TrafficLimit = e.Value;
        }

        /// <summary>
        /// Runs on every transition to Connected, so the bonus-expired dialog reappears on each
        /// connection while the state stays UpgradeBonusExpired.
        /// </summary>
        private void TryShowBandwidthDialogWhenConnected()
        {
            Logger.Trace("[TryShowBandwidthDialogWhenConnected]");

            if (BandwidthLimitState == BandwidthLimitState.UpgradeBonusExpired)
            {
                var parameters = BandwidthLimitDialogViewModel.CreateNavigationParameters(BandwidthLimitState.UpgradeBonusExpired);
                DialogService.Show<BandwidthLimitDialog>(parameters, null);
            }
        }

        #endregion

        /// <summary>
        /// Only objects that need no injected services are made here; event subscriptions wait for
        /// Initialize.
        /// </summary>
        public MainViewModel()
        {
            _connectingSemaphore = new SemaphoreSlim(1, 1);
            _disconnectingSemaphore = new SemaphoreSlim(1, 1);

            CreateTimers();
        }

        #region Commands

        /// <summary>
        /// CONNECT COMMAND 
        /// </summary>
        public ICommand ConnectCommand => new DelegateCommand<UIEventDescription>(HandleConnectCommand);

        /// <summary>
        /// SELECT VIRTUAL LOCATION COMMAND
        /// </summary>
        public ICommand SelectVirtualLocationCommand => new DelegateCommand<UIEventDescription>(HandleSelectVirtualLocationCommand);

        /// <summary>
        /// BUY PLAN NOW COMMAND  
        /// </summary>
        public ICommand ShowSubscriptionCommand => new DelegateCommand<UIEventDescription>(HandleShowSubscriptionCommand);

        /// <summary>
        /// SETTINGS SPLIT TUNNELING COMMAND
        /// </summary>
        public ICommand GoToSplitTunnelingSettingsCommand => new DelegateCommand(HandleGoToSplitTunnelingSettingsCommand);

        #endregion

        #region Public Properties

        /// <summary>
        /// Read from the service on each access; OnCurrentLocationChanged raises this name so the
        /// binding re-reads it.
        /// </summary>
        public string CurrentVirtualLocationCode => VirtualLocationService.CurrentLocation.Code;

        public ConnectButtonState ConnectButtonState
        {
            get => _connectButtonState;
            set => SetProperty(ref _connectButtonState, value);
        }

        /// <summary>
        /// No backing field; HandleUserTypeChanged and OnNavigatedTo raise its change notification.
        /// </summary>
        public UserType UserType => UserService.UserType;

        public CharacterType CharacterType
        {
            get => _characterType;
            set => SetProperty(ref _characterType, value);
        }

        /// <summary>
        /// Recomputed at the end of OnConnectionStateChanged; Initialize starts it at false.
        /// </summary>
        public bool IsSplitTunnelingEnabled
        {
            get => _isSplitTunnelingEnabled;
            set => SetProperty(ref _isSplitTunnelingEnabled, value);
        }

        [Dependency]
        public IUserService UserService
        {
            get => _userService;
            set => _userService = value;
        }

        #endregion

        [Dependency]
        public ISurveyService SurveyService
        {
            get => _surveyService;
            set => _surveyService = value;
        }

        [Dependency]
        internal ICountryNameResolver CountryNameResolver
        {
            get => _countryNameResolver;
            set => _countryNameResolver = value;
        }

        [Dependency]
        internal INetworkAvailabilityChecker NetworkAvailabilityChecker
        {
            get => _networkAvailabilityChecker;
            set => _networkAvailabilityChecker = value;
        }

        [Dependency]
        internal ITrialController TrialController
        {
            get => _trialController;
            set => _trialController = value;
        }

        [Dependency]
        internal IUserIPInformationService UserIPInformationService
        {
            get => _userIPInformationService;
            set => _userIPInformationService = value;
        }

        [Dependency]
        internal IUserSettingsService UserSettingsService
        {
            get => _userSettingsService;
            set => _userSettingsService = value;
        }

        [Dependency]
        internal IActiveTunnelConnectionsChecker ActiveTunnelConnectionsChecker
        {
            get => _activeTunnelConnectionsChecker;
            set => _activeTunnelConnectionsChecker = value;
        }

        /// <summary>
        /// Handlers are attached before the current values are read, so a change between
        /// subscribing and seeding still reaches the view model. PromotionService.Initialize runs
        /// after FullPromotionRequested is hooked, so a request it raises is not lost.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _mainWindowLoadedSubscriptionToken = EventAggregator.GetEvent<MainWindowLoadedEvent>()
                .Subscribe(HandleMainWindowLoaded);

            VirtualLocationService.CurrentLocationChanged += OnCurrentLocationChanged;
            ConnectionStateInfo.StateChanged += OnConnectionStateChanged;
            UserService.SignedInChanged += HandleSignedInChanged;
            UserService.UserTypeChanged += HandleUserTypeChanged;
            SubscriptionService.SubscriptionInfoChanged += HandleSubscriptionInfoChanged;
            BandwidthService.BandwidthLimitStateChanged += HandleBandwidthLimitStateChanged;
            DailyBandwidthService.ConsumedChanged += HandleConsumedTrafficChanged;
            DailyBandwidthService.TrafficLimitChanged += HandleTrafficLimitChanged;
            PromotionService.FullPromotionRequested += HandleFullPromotionRequested;
            PromotionService.Initialize();

            ConsumedTraffic = DailyBandwidthService.Consumed;
            TrafficLimit = DailyBandwidthService.TrafficLimit;
            BandwidthLimitState = BandwidthService.BandwidthLimitState;
            // Starts false; the replay below overwrites it when the service is already past
            // Disconnected.
            IsSplitTunnelingEnabled = false;
            // A connection the service already holds shows as such; Disconnected is the screen's start.
            if (ConnectionStateInfo.State != ConnectionState.Disconnected)
            {
                // Skipping Disconnected also keeps OnDisconnected's no-internet check from running
                // at startup.
                OnConnectionStateChanged(this, new ValueEventArgs<ConnectionState>(ConnectionStateInfo.State));
            }
        }

        /// <summary>
        /// Re-raises UserType on every navigation to this view. The Notes parameter is cast
        /// directly, so a value that is not a string throws InvalidCastException.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            RaisePropertyChanged(nameof(UserType));
            Notes = (string)navigationContext.Parameters["Notes"];

            TrackUIViewEvent(UIPageNames.Title.GateScreen, Notes);
        }

        /// <summary>
        /// Detaches each handler Initialize attached, then releases the event token, the timer and
        /// both semaphores.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            VirtualLocationService.CurrentLocationChanged -= OnCurrentLocationChanged;
            ConnectionStateInfo.StateChanged -= OnConnectionStateChanged;
            UserService.SignedInChanged -= HandleSignedInChanged;
            UserService.UserTypeChanged -= HandleUserTypeChanged;
            SubscriptionService.SubscriptionInfoChanged -= HandleSubscriptionInfoChanged;
            BandwidthService.BandwidthLimitStateChanged -= HandleBandwidthLimitStateChanged;
            DailyBandwidthService.ConsumedChanged -= HandleConsumedTrafficChanged;
            DailyBandwidthService.TrafficLimitChanged -= HandleTrafficLimitChanged;
            PromotionService.FullPromotionRequested -= HandleFullPromotionRequested;

            _mainWindowLoadedSubscriptionToken?.Dispose();
            _connectingTimer?.Dispose();

            _connectingSemaphore.Dispose();
            _disconnectingSemaphore.Dispose();
        }

        /// <summary>
        /// Opens the paywall only when the same user's type changed to Free. For example,
        /// IsUserChanged false, IsUserTypeChanged true and UserType Free navigates, while a
        /// different user signing in (IsUserChanged true) returns early.
        /// </summary>
        private void HandleSubscriptionInfoChanged(object? sender, SubscriptionChangedEventArgs e)
        {
            if (!(e is { IsUserChanged: false, IsUserTypeChanged: true } && e.Value.UserType == UserType.Free))
            {
                return;
            }

            var parameters = new NavigationParameters
            {
                { "Notes", UIPageNames.Title.GateScreen_TimeLimitReached },
                { nameof(PaywallType), Enums.PaywallType.PremiumIsOver },
            };

            NavigateTo<StripeWebView>(parameters);
        }

        private void CreateTimers()
        {
            // Infinite due time and period create the timer disarmed; nothing fires until TimerOn
            // changes it.
            _connectingTimer = new Timer(OnConnectingNotificationTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// A callback already queued when TimerOff runs can still fire, so the state is checked
        /// again and nothing is shown once Connecting has ended.
        /// </summary>
        private void OnConnectingNotificationTimerCallback(object? state)
        {
            if (_connectionState == ConnectionState.Connecting)
            {
                ShowNotification(LocalizedResources.Connection_TryingToConnect);
            }
        }

        /// <summary>
        /// Async void because it is the command delegate. The button state picks the action:
        /// Disconnected connects, Connecting disconnects to cancel, and Connected disconnects and
        /// then shows the rating dialog and a notification only if the disconnect succeeded.
        /// </summary>
        private async void HandleConnectCommand(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            switch (ConnectButtonState)
            {
                case ConnectButtonState.Disconnected:
                    await Connect();
                    break;

                case ConnectButtonState.Connecting:
                    await Disconnect();
                    break;

                case ConnectButtonState.Connected:
                {
                    // False when another disconnect holds the semaphore or when the service
                    // reports failure; neither case shows the rating dialog.
                    var disconnected = await Disconnect();

                    if (disconnected)
                    {
                        DialogService.Show<RatingDialog>(null, null);
                        ShowNotification(LocalizedResources.ConnectionStatus_Disconnected);
                    }

                    break;
                }

                default:
                    throw new NotSupportedException($"Unknown state {ConnectButtonState}.");
            }
        }

        /// <summary>
        /// Returns without calling the service if a connect is already running. The result is not
        /// used for the UI; the button and character change only through StateChanged events
        /// handled in OnConnectionStateChanged.
        /// </summary>
        private async Task Connect()
        {
            if (!await _connectingSemaphore.WaitAsync(0))
            {
                return;
            }

            try
            {
                AnalyticsService.ScreenView(UIPageNames.Title.GateScreen_Connecting);

                // Only these two service exceptions become notifications; any other exception from
                // ConnectAsync propagates after the semaphore is released.
                try
                {
                    await ConnectionService.ConnectAsync(VirtualLocationService.CurrentLocation, VpnConnectionReason.UI);
                }
                catch (ServiceUnavailableException)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "[{0}] VPN Service unavailable", nameof(Connect));
                    ShowNotification(LocalizedResources.Connection_ServiceConnectionFailure, UIPageNames.Title.GateScreenE);
                }
                catch (ServiceCommunicationException)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "[{0}] {1}", nameof(Connect), UIPageNames.Title.ConnectionFailure);
                    ShowNotification(LocalizedResources.Connection_RepairApp, UIPageNames.Title.RepairAppClick);
                }
            }
            finally
            {
                // Released in finally so a thrown error cannot block every later connect attempt.
                _connectingSemaphore.Release();
            }
        }

        /// <summary>
        /// Clears the first-connection flag so that HandleMainWindowLoaded stops showing the
        /// first-time message. Data-store failures are only logged, while other errors are also
        /// reported through ExceptionPolicy. Nothing is rethrown, so OnConnected always continues.
        /// </summary>
        private void TryResetFirstTimeConnection()
        {
            try
            {
                // Reads first so the store is written only when the flag is still true.
                if (SettingsService.FirstTimeConnection.Value)
                {
                    SettingsService.FirstTimeConnection.Value = false;
                }
            }
            catch (DataAccessException ex)
            {
                Logger.Error(ex, "[{Method}] Failed to access the data store while resetting the first time connection flag", nameof(TryResetFirstTimeConnection));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[{Method}] Failed to reset the first time connection flag", nameof(TryResetFirstTimeConnection));
                ExceptionPolicy.ReportException(ex);
            }
        }

        /// <summary>
        /// Returns false without touching the service when another disconnect holds the semaphore;
        /// otherwise it returns the service's own result.
        /// </summary>
        private async Task<bool> Disconnect()
        {
            if (!await _disconnectingSemaphore.WaitAsync(0))
            {
                return false;
            }

            try
            {
                // The screen name depends on the state at click time: Connected logs
                // BeforeDisconnecting, while Connecting or any other state logs Disconnecting.
                AnalyticsService.ScreenView(ConnectionStateInfo.State == ConnectionState.Connected
                    ? UIPageNames.Title.GateScreen_BeforeDisconnecting
                    : UIPageNames.Title.GateScreen_Disconnecting);
                // Disarmed before awaiting so the trying-to-connect notification cannot appear
                // while a connect is being cancelled.
                TimerOff();

                var disconnected = await ConnectionService.DisconnectAsync(VpnConnectionReason.UI);

                if (!disconnected)
                {
                    ShowNotification(LocalizedResources.Connection_RepairApp, UIPageNames.Title.RepairAppClick);
                    Logger.Error(UIPageNames.Title.DisconnectionFailureE);
                }

                return disconnected;
            }
            finally
            {
                _disconnectingSemaphore.Release();
            }
        }

        /// <summary>
        /// Passes the click's Action value to the location view as the navigation argument.
        /// </summary>
        private void HandleSelectVirtualLocationCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView(UIPageNames.Title.GateScreen_Regions);
            TrackUIClickEvent(description);

            NavigateTo<SelectVirtualLocationView>(description.Action);
        }

        /// <summary>
        /// Opens the paywall with the Bandwidth type, and the click's Placement becomes Notes.
        /// </summary>
        private void HandleShowSubscriptionCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView(UIPageNames.Title.GateScreen_Paywall);
            TrackUIClickEvent(description);

            var parameters = new NavigationParameters
            {
                { "Notes", description.Placement },
                { nameof(PaywallType), Enums.PaywallType.Bandwidth },
            };
            NavigateTo<StripeWebView>(parameters);
        }

        private void OnCurrentLocationChanged(object? sender, ValueEventArgs<VpnLocation> e)
        {
            RaisePropertyChanged(nameof(CurrentVirtualLocationCode));
        }

        /// <summary>
        /// Suspended and Disconnecting leave the button and character unchanged. The
        /// split-tunneling flag is then recomputed from whatever button state remains.
        /// </summary>
        private void OnConnectionStateChanged(object? sender, ValueEventArgs<ConnectionState> e)
        {
            var state = e.Value;
            _connectionState = state;

            switch (state)
            {
                case ConnectionState.Disconnected:
                {
                    ConnectButtonState = ConnectButtonState.Disconnected;
                    CharacterType = CharacterType.Static;
                    OnDisconnected();
                    break;
                }

                case ConnectionState.Connecting:
                {
                    ConnectButtonState = ConnectButtonState.Connecting;
                    CharacterType = CharacterType.StaticConnecting;
                    OnConnecting();
                    break;
                }

                case ConnectionState.Connected:
                {
                    ConnectButtonState = ConnectButtonState.Connected;
                    CharacterType = CharacterType.Success;
                    ShowNotification(LocalizedResources.ConnectionStatus_Connected);
                    OnConnected();
                    break;
                }

                case ConnectionState.Suspended:
                case ConnectionState.Disconnecting:
                {
                    break;
                }
            }

            // Based on the button state, not on the raw state. For example, Connected followed by
            // Suspended keeps the Connected button, so the flag stays true if ExcludeDomains or
            // RouteDomains is set, while Connecting gives false.
            IsSplitTunnelingEnabled = ConnectButtonState == ConnectButtonState.Connected && (UserSettingsService.ExcludeDomains.Value || UserSettingsService.RouteDomains.Value);
        }

        /// <summary>
        /// Clears the first-time flag and stops the timer before the trial and bandwidth dialogs
        /// are considered.
        /// </summary>
        private void OnConnected()
        {
            TryResetFirstTimeConnection();
            TimerOff();

            // Set before the trial check because the same Notes value is passed to
            // TrialController.Show.
            Notes = "Connected";
            if (TrialController.NeedToShow())
            {
                TrialController.Show(Notes);
            }

            TryShowBandwidthDialogWhenConnected();
        }

        private void OnConnecting()
        {
            TimerOn();
        }

        /// <summary>
        /// Warns only when the network is unavailable and no tunnel connection is active; either
        /// one being present suppresses the message.
        /// </summary>
        private void OnDisconnected()
        {
            TimerOff();
            Notes = string.Empty;

            if (!NetworkAvailabilityChecker.IsNetworkAvailable && !ActiveTunnelConnectionsChecker.HasActiveTunnelConnections)
            {
                ShowNotification(LocalizedResources.Connection_NoInternetConnection, UIPageNames.Title.NoInternetConnectionMessage);
            }
        }

        private void TimerOn()
        {
            // One-shot: it fires once 5000 ms after arming, and calling TimerOn again restarts the
            // countdown.
            _connectingTimer.Change(5000, Timeout.Infinite);
        }

        private void TimerOff()
        {
            _connectingTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// When a page name is given, it is tracked as a view event before the text is published on
        /// NotificationMessageEvent for the window to display.
        /// </summary>
        private void ShowNotification(string message, string? onClickUiPageName = null)
        {
            if (onClickUiPageName != null)
            {
                TrackUIViewEvent(onClickUiPageName, null);
            }

            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(message);
        }

        /// <summary>
        /// Subscribed in Initialize; shows the first-time hint until TryResetFirstTimeConnection
        /// clears the flag after a connection.
        /// </summary>
        private void HandleMainWindowLoaded()
        {
            if (SettingsService.FirstTimeConnection.Value)
            {
                ShowNotification(LocalizedResources.FirstTime_Message);
            }
        }

        /// <summary>
        /// Only signing in shows an alert; signing out is only logged.
        /// </summary>
        private void HandleSignedInChanged(object? sender, ValueEventArgs<bool> e)
        {
            var isSignedIn = e.Value;
            Logger.Trace(CultureInfo.InvariantCulture, $"[{nameof(HandleSignedInChanged)} IsSignedIn='{isSignedIn}']");

            if (isSignedIn)
            {
                AlertService.ShowSuccess(LocalizedResources.SignIn_SignedIn, "SignedIn");
            }
        }

        private void HandleUserTypeChanged(object? sender, ValueEventArgs<UserType> e)
        {
            RaisePropertyChanged(nameof(UserType));
        }

        /// <summary>
        /// Opens the paywall in the ApplicationViewModel region and passes the promotion and its
        /// trigger date as parameters.
        /// </summary>
        private void HandleFullPromotionRequested(object? sender, ValueEventArgs<PromotionRequestedEventArgs> e)
        {
            NavigationService.Navigate(nameof(Velbelor.Client.Interface.ViewModels.ApplicationViewModel), nameof(StripeWebView), new NavigationParameters
            {
                { nameof(Vpn.Client.Services.Promotion.Promotion), e.Value.Promotion },
                { nameof(e.Value.TriggerDate), e.Value.TriggerDate },
            });
        }

        /// <summary>
        /// Opens the settings view with a SettingsCategory value that names the split-tunneling
        /// group to show.
        /// </summary>
        private void HandleGoToSplitTunnelingSettingsCommand()
        {
            NavigationService.Navigate(nameof(Velbelor.Client.Interface.ViewModels.ApplicationViewModel), nameof(SettingsMainView), new NavigationParameters()
            {
                { "SettingsCategory", "#selectiveNetworkingSettingGroup" },
            });
        }
    }
}
