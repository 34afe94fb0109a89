/*
 * Supports a payment web page: it exposes the device hash and a data folder path, and reacts to
 * responses and link messages handed to it. A successful "customer_portal" response goes back, a
 * successful "plan" response refreshes subscription info and opens the main view, and a failed
 * "manual" response opens an external page. On navigation it shows an alert chosen by the paywall
 * type, refreshes the subscription configuration and starts listening for user-type changes.
 * Leaving the view stops listening. A change to a paid user moves to the main view.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Threading.Tasks;
using Velbelor.Client.Interface.ViewModels.Enums;
using Foundation.Annotations;
using Foundation.Sdk;
using Foundation.Sdk.Presentation;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.ViewModels.Dialogs;
using Velbelor.Client.Interface.Services;
using Velbelor.Client.Interface.Views;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Dialogs;
using Foundation.Common;
using Velbelor.Client.Interface.Common;
using Unity;

namespace Velbelor.Client.Interface.ViewModels.Purchase
{
    internal class StripeWebViewModel : ClientViewModelBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Navigation parameter key read in OnNavigatedTo. When it is absent or null, the paywall
        /// type defaults to TrialIsOver.
        /// </summary>
        public const string PaywallTypeKey = "PaywallType";

        private readonly IProductInstance _productInstance;
        private readonly IExternalLinkCatalog _externalLinkCatalog;
        private readonly IConfirmationDialogService _confirmationDialogService;

        private IUserService _userService;

        public StripeWebViewModel(IProductInstance productInstance, IExternalLinkCatalog externalLinkCatalog, IConfirmationDialogService confirmationDialogService)
        {
            _productInstance = Check.NotNull(productInstance, nameof(productInstance));
            _externalLinkCatalog = Check.NotNull(externalLinkCatalog, nameof(externalLinkCatalog));
            _confirmationDialogService = Check.NotNull(confirmationDialogService, nameof(confirmationDialogService));
        }
        
        /// <summary>
        /// Filled by Unity property injection after construction, so it is still unset inside the
        /// constructor. It is first used in OnNavigatedTo.
        /// </summary>
        [Dependency]
        internal IUserService UserService
        {
            get => _userService;
            set => _userService = value;
        }

        public string DeviceHash => _productInstance.DeviceHash.Value;

        public string GetDataFolderPath()
        {
            // Combines the machine-wide application data folder, the product display name and
            // "data", for example ProgramData\<DisplayName>\data on Windows.
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), _productInstance.DisplayName, "data");
        }

        /// <summary>
        /// A null response is ignored. The action is compared case-insensitively, and combinations
        /// other than the three handled ones do nothing.
        /// </summary>
        public async Task HandleStripeResponse(StripeResponse response)
        {
            if(response != null)
            {
                if (response.Success)
                {
                    if (string.Equals(response.Action, "customer_portal", StringComparison.OrdinalIgnoreCase))
                    {
                        NavigationService.GoBack();
                    }
                    else if (string.Equals(response.Action, "plan", StringComparison.OrdinalIgnoreCase))
                    {
                        // Awaited so the subscription info is refreshed before the main view is
                        // shown.
                        await SubscriptionService.UpdateSubscriptionInfo();
                        NavigateTo<MainView>("");
                    }
                }
                else
                {
                    if (string.Equals(response.Action, "manual", StringComparison.OrdinalIgnoreCase))
                    {
                        // UseShellExecute hands the URL to the shell, which opens it in the
                        // default browser instead of trying to run it as an executable.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"https://links.example/invite-friends") { UseShellExecute = true });
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for messages without the "velbelor_" prefix so the caller can handle them.
        /// Prefixed messages return true even when no case matches. The message must not be null,
        /// since StartsWith is called on it.
        /// </summary>
        public bool HandleOpenLink(string message)
        {
            if(!message.StartsWith("velbelor_"))
            {
                return false;
            }
            switch(message)
            {
                case "velbelor_faq":
                    BrowserService.OpenUrl(_externalLinkCatalog.FaqUri);
                    break;
                case "velbelor_privacypolicy":
                    BrowserService.OpenUrl(_externalLinkCatalog.PrivacyPolicyUri);
                    break;
                case "velbelor_termsofservice":
                    BrowserService.OpenUrl(_externalLinkCatalog.TermsOfServiceUri);
                    break;
            }
            return true;
        }

        public async Task<bool> ShowServiceNotAvailable()
        {
            // When the user declines, the view goes back and the method returns false. Otherwise
            // it stays and returns true.
            if (await _confirmationDialogService.ShowConfirmationDialog(
                LocalizedResources.Stripe_NoInternet_Title,
                LocalizedResources.Stripe_NoInternet_Text,
                cancelText: LocalizedResources.Stripe_NoInternet_CancelText,
                confirmText: LocalizedResources.Stripe_NoInternet_ConfirmText) == false)
            {
                NavigationService.GoBack();
                return false;
            }
            return true;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            var paywall = navigationContext.Parameters.GetOrDefault<PaywallType?>(PaywallTypeKey) ?? PaywallType.TrialIsOver;
            TrackUIViewEvent("Paywall_ViewType", paywall.ToString());
            // Other paywall values are still tracked but show no alert.
            if (paywall == PaywallType.TrialIsOver)
            {
                AlertService.ShowError(LocalizedResources.PaywallView_TrialExpiredMessage, LocalizedResources.PaywallView_SubscriptionExpiredTitle);
            }
            else if(paywall == PaywallType.PremiumIsOver)
            {
                AlertService.ShowError(LocalizedResources.PaywallView_SubscriptionExpiredMessage, LocalizedResources.PaywallView_SubscriptionExpiredTitle);
            }
            SubscriptionService.UpdateSubscriptionConfiguration();
            // Paired with the removal in OnNavigatedFrom so the handler does not act after the
            // view is left. The '!' only silences the nullable warning and relies on injection
            // having happened.
            UserService!.UserTypeChanged += HandleUserTypeChanged;
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            UserService!.UserTypeChanged -= HandleUserTypeChanged;
        }

        private void HandleUserTypeChanged(object sender, ValueEventArgs<UserType> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{ClassName}.{MethodName}: {Value}", nameof(StripeWebViewModel), nameof(HandleUserTypeChanged), e.Value);
            // Every change is logged at trace level, but only a change to Paid leaves the paywall.
            if (e.Value == UserType.Paid)
            {
                Logger.Info(CultureInfo.InvariantCulture, "{ClassName}: navigating to main view", nameof(StripeWebViewModel));
                NavigateTo<MainView>($"");
            }
        }
    }
}
