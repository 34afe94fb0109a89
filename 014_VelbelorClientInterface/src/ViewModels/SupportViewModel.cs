/*
 * Drives the support screen, offering FAQ, email and live chat, and tracking analytics for each
 * action. FAQ opens a catalog link in the browser, and email delegates to the injected support
 * service. Chat is the involved path. A signed-in Basic user gets a chat URL fetched from the
 * support service, guarded by a network check and a busy flag. Everyone else, including signed-out
 * users, is sent to a purchase web view with paywall parameters.
 */
using System;
using System.Windows.Input;
using Velbelor.Client.Interface.Services;
using Velbelor.Client.Interface.Views.Purchase;
using Foundation.Annotations;
using NLog;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using Unity;
using Vpn.Client.Infrastructure;
using Vpn.Client.Interface.Constants;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.NetworkAvailability;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Support;
using ISupportService = Vpn.Client.Services.Support.ISupportService;

namespace Velbelor.Client.Interface.ViewModels
{
    #region SupportViewModel

    internal sealed class SupportViewModel : VelbelorViewModelBase
    {
        public SupportViewModel(IExternalLinkCatalog linkCatalog, INetworkAvailabilityChecker networkAvailabilityChecker, IUserService userService)
        {
            _externalLinkCatalog = Check.NotNull(linkCatalog, nameof(linkCatalog));
            _networkAvailabilityChecker = Check.NotNull(networkAvailabilityChecker, nameof(networkAvailabilityChecker));
            _userService = Check.NotNull(userService, nameof(userService));

            // Starts not busy; the flag is raised only for the duration of a chat request.
            _isLiveChatBusy = false;
        }

        #region Constants
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        #endregion

        #region Properties

        public bool IsLiveChatBusy
        {
            get => _isLiveChatBusy;
            set => SetProperty(ref _isLiveChatBusy, value);
        }

        #endregion

        #region Commands

        public ICommand FaqCommand => new DelegateCommand<UIEventDescription>(description =>
        {
            AnalyticsService.ScreenView("FAQ");
            TrackUIClickEvent(description);
            BrowserService.OpenUrl(_externalLinkCatalog.FaqUri);
        });

        /// <summary>
        /// Like the other commands here, each property read returns a fresh DelegateCommand.
        /// </summary>
        public ICommand EmailCommand => new DelegateCommand<UIEventDescription>(Email);

        public ICommand ChatCommand => new DelegateCommand<UIEventDescription>(Chat);

        #endregion

        #region Injections

        /// <summary>
        /// Filled by Unity property injection after construction, so it cannot be used inside the
        /// constructor.
        /// </summary>
        [Dependency]
        internal ISupportService SupportService { get; set; }

        #endregion

        #region Methods

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The null argument is passed as the second tracking parameter; no extra event data is
            // attached.
            TrackUIViewEvent(ViewsConstants.SupportView, null);
        }

        private void Email(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ViewsConstants.SupportView);
            TrackUIClickEvent(description);
            SupportService.SendEmail();
        }

        /// <summary>
        /// Branches on the account. Only a signed-in user of type Basic reaches the chat URL; for
        /// example, a signed-in user of another type or a signed-out user goes to the paywall
        /// branch.
        /// </summary>
        private void Chat(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ViewsConstants.SupportView);
            TrackUIClickEvent(description);

            if (_userService.SignedIn && _userService.UserType == UserType.Basic)
            {
                IsLiveChatBusy = true;
                // The disposable clears IsLiveChatBusy when the using block exits, including after
                // a caught exception. The busy state therefore spans exactly the network check,
                // the query and the browser launch.
                using (var releaseBusy = Foundation.Common.Disposable.Create(() => IsLiveChatBusy = false))
                {
                    try
                    {
                        if (_networkAvailabilityChecker.IsNetworkAvailable)
                        {
                            // This is a synchronous call, so the busy flag is set and cleared
                            // around the query on the calling thread.
                            var chatConfig = SupportService.QuerySupportChatConfig();
                            // Covers both a null configuration and a configuration without a chat
                            // URL; either case only logs a warning and shows nothing to the user.
                            if (chatConfig?.AccountChatURL != null)
                            {
                                BrowserService.OpenUrl(chatConfig.AccountChatURL);
                            }
                            else
                            {
                                Log.Warn("Chat configuration service did not return required link. This actually should not happen, since our local cache should've supplied it. Guess something is terribly off.");
                            }
                        }
                        else
                        {
                            AlertService.ShowError(Vpn.Client.Interface.Common.LocalizedResources.Connection_NoInternetConnection, "Check your connection");
                        }
                    }
                    catch (Exception exception)
                    {
                        // Every exception from the chat steps is logged and swallowed, so the
                        // command never faults; the using block still resets the busy flag.
                        Log.Error(exception, "Failed to do #Chat tasks in SupportViewModel", new object[]
                        {
                            nameof(Chat)
                        });
                    }
                }
            }
            else
            {
                // The paywall view receives the click's placement and the General paywall type as
                // navigation parameters.
                var parameters = new NavigationParameters();
                parameters.Add(ParameterConstants.Placement, description.Placement);
                parameters.Add(ParameterConstants.PaywallType, Enums.PaywallType.General);
                NavigateTo<StripeWebView>(parameters);
            }

        }

        #endregion

        #region Private fields

        private readonly IExternalLinkCatalog _externalLinkCatalog;
        private readonly INetworkAvailabilityChecker _networkAvailabilityChecker;
        private readonly IUserService _userService;
        private bool _isLiveChatBusy;

        #endregion
    }

    #endregion
}
