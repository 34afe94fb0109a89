/*
 * Holds view models for a sign-out dialog, a location info dialog and a diagnostics screen, along
 * with a controller that decides when free users see the onboarding view and a banner control with
 * a placement property. The sign-out command checks the network, unlinks the device and then reads
 * the stored linking status to choose a success or failure alert. The dialog closes afterwards on
 * every path. The trial controller keeps a cached user type that a subscription event updates. It
 * also stores a shown flag and the last show time in a data container, and these gate repeat
 * showings to once per day.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Purchase;
using Velbelor.Client.Interface.Views.Settings;
using Velbelor.Client.Interface.Views.SignIn;
using Foundation.Annotations;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Extensions;
using Foundation.Sdk;
using Foundation.UnifiedApi;
using NLog;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.ViewModels.Dialogs;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.NetworkAvailability;
using Vpn.Client.Services.Subscription;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    /// <summary>
    /// Sign-out dialog state: Email and IsWaiting are refreshed from settings each time the dialog
    /// is navigated to.
    /// </summary>
    internal sealed class SignOutDialogViewModel : DialogViewModel
    {
        public SignOutDialogViewModel(INetworkAvailabilityChecker networkAvailabilityChecker)
        {
            _networkAvailabilityChecker = networkAvailabilityChecker;
        }

        /// <summary>
        /// Each read of this property builds a new command instance, and the async delegate runs
        /// the whole sign-out flow.
        /// </summary>
        public ICommand SignOutCommand => new DelegateCommand<UIEventDescription>(async delegate (UIEventDescription description)
        {
            // IsWaiting is set to true here and is not cleared by this command; only OnNavigatedTo
            // resets it.
            IsWaiting = true;
            AnalyticsService.ScreenView("screenviews/dialogs/signout");
            TrackUIClickEvent(description);
            try
            {
                // With no network the flow stops before unlinking, but the finally block still
                // dismisses the dialog.
                if (!_networkAvailabilityChecker.IsNetworkAvailable)
                {
                    AlertServiceExtensions.ShowError(
                        AlertService,
                        new AlertMetadata(
                            LocalizedResources.Connection_NoInternetConnection,
                            "signout-dialog"));
                    return;
                }
                // Success is judged by the stored linking status after this call, not by a return
                // value from UnlinkDevice.
                await LinkingService.UnlinkDevice();
                if (SettingsService.LinkingStatus.Value == DeviceLinkingStatus.Unlinked)
                {
                    // The saved email is cleared only when the status confirms the device is
                    // unlinked.
                    SettingsService.UserEmailAddress.Value = string.Empty;
                    AlertService.ShowSuccess(LocalizedResources.SignOut_SignedOut, "signout-dialog");
                }
                else
                {
                    AlertService.ShowError(LocalizedResources.SignOut_FailedToSignOut, "signout-dialog");
                }
            }
            catch (UnifiedApiException ex)
            {
                // Only UnifiedApiException is handled here; it is logged and shown as the same
                // failure alert as a still-linked status.
                SignOutDialogViewModel._log.Error(ex, "logout failed with error");
                AlertService.ShowError(LocalizedResources.SignOut_FailedToSignOut, "signout-dialog");
            }
            finally
            {
                // Runs after an early return, a success, a failure alert or a caught exception, so
                // the dialog closes in each of those cases.
                DialogService.DismissDialog();
            }
        });

        public string? Email
        {
            get => _email;
            // SetProperty raises change notification under the explicit name "email" rather than
            // the property name.
            set => SetProperty(ref _email, value, "email");
        }

        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value, "isWaiting");
        }

        /// <summary>
        /// Unity fills this property after construction because of the Dependency attribute; until
        /// then the backing field holds default!.
        /// </summary>
        [Dependency]
        internal ILinkingService LinkingService
        {
            get => _linkingService;
            set => _linkingService = value;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The "notes" navigation parameter is cast to a string and kept for tracking.
            base.Notes = (string?)navigationContext.Parameters["notes"];
            base.TrackUIViewEvent("popup_signout", base.Notes);
            // Resets the waiting flag so that a reopened dialog does not keep the state left by an
            // earlier sign-out attempt.
            IsWaiting = false;
            // The email is copied from settings on each navigation, so it reflects the current
            // stored address.
            Email = base.SettingsService.UserEmailAddress.Value;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        private readonly INetworkAvailabilityChecker _networkAvailabilityChecker;

        private string? _email;

        private bool _isWaiting;

        private ILinkingService _linkingService = default!;
    }
}

namespace Velbelor.Client.Interface.ViewModels.Dialogs.Info
{
    internal sealed class LocationInfoDialogViewModel : DialogViewModel
    {
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Only records a view event with no notes; the dialog has no other behaviour of its
            // own.
            base.TrackUIViewEvent("popup_locations", null);
        }
    }
}

namespace Velbelor.Client.Interface.ViewModels.Diagnostics
{
    /// <summary>
    /// A debug entry either runs DisplayAction directly or, when that is null, navigates by Name
    /// with optional Parameters.
    /// </summary>
    public sealed class DebugItemViewModel
    {
        public string Name { get; set; } = default!;

        public Type? ViewModelType { get; set; }

        public NavigationParameters? Parameters { get; set; }

        public Action? DisplayAction { get; set; }
    }

    public class DebugViewModel : ClientViewModelBase
    {
        public DebugViewModel(IProductInstance productInstance)
        {
            // The device hash is validated through Check.NotNull and read once, so later changes
            // to it are not shown.
            this._deviceHash = Check.NotNull<IProductInstance>(productInstance, "productInstance").DeviceHash.Value;
            // GetReadOnlyProperties is an iterator, so the stored sequence is re-run on each
            // enumeration but yields the same fixed values.
            this._readOnlyProperties = this.GetReadOnlyProperties();
            this._navigateToCommand = new DelegateCommand<DebugItemViewModel>(delegate (DebugItemViewModel item)
            {
                try
                {
                    // DisplayAction takes priority over navigation when both are set.
                    if (item.DisplayAction != null)
                    {
                        item.DisplayAction();
                    }
                    else
                    {
                        NavigationParameters navigationParameters = item.Parameters ?? new NavigationParameters();
                        // Navigates the "DebugView" region to the entry's Name; ViewModelType is
                        // not used by this command.
                        base.NavigationService.Navigate("DebugView", item.Name, navigationParameters);
                    }
                }
                catch (Exception ex)
                {
                    // Any display or navigation error is logged and swallowed, so a broken entry
                    // does not crash the debug screen.
                    DebugViewModel._log.Error(ex, "[DebugView] Display error");
                }
            });
        }

        /// <summary>
        /// Static, and a new read-only list is built on each access; every entry sets only Name and
        /// ViewModelType.
        /// </summary>
        public static ReadOnlyCollection<DebugItemViewModel> Views
        {
            get
            {
                return new List<DebugItemViewModel>
                {
                    new DebugItemViewModel
                    {
                        Name = "Onboarding",
                        ViewModelType = typeof(OnboardingView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "MainView",
                        ViewModelType = typeof(MainView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "AccountView",
                        ViewModelType = typeof(AccountView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "SupportView",
                        ViewModelType = typeof(SupportView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "SettingsView",
                        ViewModelType = typeof(SettingsTabView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "SignInView",
                        ViewModelType = typeof(SignInView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "EmailSignInView",
                        ViewModelType = typeof(EmailSignInView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "LinkingView",
                        ViewModelType = typeof(LinkingView)
                    },
                    new DebugItemViewModel
                    {
                        Name = "StripeWebView",
                        ViewModelType = typeof(StripeWebView)
                    }
                }.AsReadOnly();
            }
        }

        public IEnumerable<KeyValuePair<string, string>> ReadOnlyProperties
        {
            get { return this._readOnlyProperties; }
        }

        public ICommand NavigateToCommand
        {
            get { return this._navigateToCommand; }
        }

        private IEnumerable<KeyValuePair<string, string>> GetReadOnlyProperties()
        {
            // Yields the assembly version first and the device hash second, each under a literal
            // key string.
            yield return new KeyValuePair<string, string>("VERSION_LABEL_KEY", DebugViewModel.Version);
            yield return new KeyValuePair<string, string>("DEVICE_KEY", this._deviceHash);
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        private readonly string _deviceHash;

        private readonly IEnumerable<KeyValuePair<string, string>> _readOnlyProperties;

        /// <summary>
        /// Computed once per type from the assembly that contains DebugViewModel.
        /// </summary>
        private static readonly string Version = typeof(DebugViewModel).Assembly.GetAssemblyVersion(4);

        private readonly ICommand _navigateToCommand;
    }
}

namespace Velbelor.Client.Interface.Trial
{
    /// <summary>
    /// Decides whether the trial onboarding view should be shown and records when it was.
    /// </summary>
    public sealed class TrialController : ITrialController
    {
        public TrialController(IDataContainer dataContainer, ISubscriptionService subscriptionService, INavigationService navigationService)
        {
            this.NavigationService = Check.NotNull<INavigationService>(navigationService, "navigationService");
            this.SubscriptionService = Check.NotNull<ISubscriptionService>(subscriptionService, "subscriptionService");
            Check.NotNull<IDataContainer>(dataContainer, "dataContainer");
            this.DataContainer = dataContainer.Open("TrialController");
            // Seeds the user type from the current subscription info; the handler below keeps it
            // in sync.
            this.UserType = this.SubscriptionService.SubscriptionInfo.UserType;
            this.SubscriptionService.SubscriptionInfoChanged += delegate (object _, SubscriptionChangedEventArgs e)
            {
                this.UserType = e.Value.UserType;
            };
            // The refresh is requested after the handler is attached, so a change it raises
            // updates UserType.
            this.SubscriptionService.UpdateSubscriptionInfo();
        }

        public bool NeedToShow()
        {
            // Only free users qualify. Example: if the view was shown 25 hours ago, 1.04 days is
            // at least 1 and the result is true; at 10 hours it is false. A missing timestamp
            // reads as now, which gives an elapsed time near 0.
            return this.UserType == UserType.Free && (!this.IsShowed() || (DateTimeOffset.UtcNow - this.GetLastShowTime()).TotalDays >= 1.0);
        }

        public void Show(string? notes)
        {
            // The in-memory flag is set before persisting, so a failed write still counts as shown
            // for this instance.
            this._showed = true;
            this.NavigationService.NavigateTo<OnboardingView>(notes);
            try
            {
                // The flag and the UTC time are written after navigation; write failures are only
                // logged.
                this.DataContainer.Write("isTrialShowed", true);
                this.DataContainer.Write("lastShowTime", DateTimeOffset.UtcNow);
            }
            catch (Exception ex)
            {
                TrialController._log.Error(ex, "[TRIAL] Dnm container error");
            }
        }

        private bool IsShowed()
        {
            bool flag2;
            try
            {
                bool flag;
                // The in-memory flag short-circuits the stored read; a missing key or a stored
                // false counts as not shown.
                flag2 = this._showed || (this.DataContainer.TryRead("isTrialShowed", out flag) && flag);
            }
            catch (Exception ex)
            {
                TrialController._log.Error(ex, "[TRIAL] Cannot read IsTrialShowed");
                // A read failure counts as not shown, so NeedToShow returns true for a free user.
                flag2 = false;
            }
            return flag2;
        }

        private DateTimeOffset GetLastShowTime()
        {
            DateTimeOffset dateTimeOffset;
            DateTimeOffset dateTimeOffset2;
            try
            {
                // A missing timestamp falls back to the current time, so the one-day check fails
                // until a real time is stored.
                dateTimeOffset2 = this.DataContainer.TryRead("lastShowTime", out dateTimeOffset) ? dateTimeOffset : DateTimeOffset.UtcNow;
            }
            catch (Exception ex)
            {
                TrialController._log.Error(ex, "[TRIAL] Cannot Get last show time");
                // Errors also fall back to now, which suppresses showing rather than forcing it.
                dateTimeOffset2 = DateTimeOffset.UtcNow;
            }
            return dateTimeOffset2;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Written from the SubscriptionInfoChanged handler as well as the constructor.
        /// </summary>
        private UserType UserType;

        private bool _showed;

        private readonly IDataContainer DataContainer;

        private readonly INavigationService NavigationService;

        private readonly ISubscriptionService SubscriptionService;
    }
}

namespace Velbelor.Client.Interface.Themes.Custom
{
    public partial class ReconnectBanner : UserControl
    {
        /// <summary>
        /// Registers a string Placement property with a null default value.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(string), typeof(ReconnectBanner), new PropertyMetadata(null));

        public ReconnectBanner()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// CLR wrapper that reads and writes the dependency property, so bindings and styles go
        /// through PlacementProperty.
        /// </summary>
        public string Placement
        {
            get
            {
                return (string)GetValue(PlacementProperty);
            }
            set
            {
                SetValue(PlacementProperty, value);
            }
        }
    }
}
