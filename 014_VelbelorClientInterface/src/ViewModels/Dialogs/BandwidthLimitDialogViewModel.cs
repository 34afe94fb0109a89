/*
 * Configures a bandwidth-limit dialog from a BandwidthLimitState passed through Prism navigation,
 * choosing the title, message parts, accent brush and data-back flag for each state. Callers build
 * the parameters with CreateNavigationParameters, and OnNavigatedTo reads back the same key. After
 * setting the bindable properties, OnNavigatedTo records a view event tagged with Notes and
 * publishes an event asking the main window to show and activate. The upgrade command closes the
 * dialog and navigates to the purchase web view with a bandwidth paywall. DailyBandwidthService is
 * property-injected by Unity, so it is not yet set inside the constructor.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Services.Bandwidth;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    internal sealed class BandwidthLimitDialogViewModel : DialogViewModel
    {
        #region Fields

        /// <summary>
        /// The brushes are built once in the constructor and reused on every navigation.
        /// OnNavigatedTo assigns one by state: success for restore, warning for 50 and 80, error
        /// for 100.
        /// </summary>
        private readonly Brush errorBrush;
        private readonly Brush successBrush;
        private readonly ICommand upgradeNowCommand;
        private readonly Brush warningBrush;
        private string text;
        private Brush brush;
        private string title;
        private bool isDataBack;
        private string usedTrafficText;
        private string additionalText;
        private IDailyBandwidthService dailyBandwidthService;

        #endregion

        #region Properties

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                SetProperty(ref title, value, @"Title");
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                SetProperty(ref text, value, @"Text");
            }
        }

        public string UsedTrafficText
        {
            get
            {
                return usedTrafficText;
            }
            set
            {
                SetProperty(ref usedTrafficText, value, @"UsedTrafficText");
            }
        }

        public string AdditionalText
        {
            get
            {
                return additionalText;
            }
            set
            {
                SetProperty(ref additionalText, value, @"AdditionalText");
            }
        }

        public Brush Brush
        {
            get
            {
                return brush;
            }
            set
            {
                SetProperty(ref brush, value, @"Brush");
            }
        }

        /// <summary>
        /// True only for the restored-connection state; every other handled state sets it false.
        /// </summary>
        public bool IsDataBack
        {
            get
            {
                return isDataBack;
            }
            set
            {
                SetProperty(ref isDataBack, value, @"IsDataBack");
            }
        }

        public ICommand UpgradeNowCommand
        {
            get
            {
                return upgradeNowCommand;
            }
        }

        /// <summary>
        /// Unity fills this after construction. Only the restore and 80% cases read it, so the
        /// other states never dereference it.
        /// </summary>
        [Dependency]
        internal IDailyBandwidthService DailyBandwidthService
        {
            get
            {
                return dailyBandwidthService;
            }
            set
            {
                dailyBandwidthService = value;
            }
        }

        #endregion

        #region Constructors

        public BandwidthLimitDialogViewModel()
        {
            this.upgradeNowCommand = new DelegateCommand<Vpn.Client.Interface.Tracking.UIEventDescription>(UpgradeNow);
            this.successBrush = new SolidColorBrush(Color.FromRgb(43, 227, 111));
            this.warningBrush = new SolidColorBrush(Color.FromRgb(255, 175, 94));
            this.errorBrush = new SolidColorBrush(Color.FromRgb(255, 94, 94));
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The key must match the one OnNavigatedTo reads; with a mismatch the dialog's text
        /// properties stay unset.
        /// </summary>
        internal static NavigationParameters CreateNavigationParameters(BandwidthLimitState state)
        {
            var parameters = new NavigationParameters();
            parameters.Add(@"BandwidthLimitState", state);
            return parameters;
        }

        #endregion

        #region Public Methods

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            BandwidthLimitState BandwidthLimitState;

            // If the parameter is absent, no property changes and Notes keeps its previous value.
            // The view event and the main-window event still fire.
            if (navigationContext.Parameters.TryGetValue(@"BandwidthLimitState", out BandwidthLimitState))
            {
                switch (BandwidthLimitState)
                {
                    case BandwidthLimitState.RestoreConnectionLimitReachedNotification:
                        Title = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_ConnectionRestoredTitle;
                        // The limit is divided by 1048576 (1024 × 1024) before formatting, so
                        // 524288000 becomes 500. The literal "1" fills the second placeholder.
                        Text = String.Format(System.Globalization.CultureInfo.CurrentCulture, Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_ConnectionRestoredText, DailyBandwidthService.TrafficLimit / 1048576, @"1");
                        UsedTrafficText = null;
                        AdditionalText = null;
                        Brush = successBrush;
                        IsDataBack = true;
                        Notes = @"restore";
                        break;
                    case BandwidthLimitState.Fifty:
                        Title = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit50ReachedTitle;
                        // The localized text must contain "50%"; otherwise IndexOf returns -1 and
                        // Substring throws. Text takes everything before the marker.
                        // AdditionalText resumes five characters after the marker's start,
                        // skipping the three-character marker and the two characters after it.
                        int fiftyPercentIndex = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit50ReachedText.IndexOf(@"50%");
                        Text = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit50ReachedText.Substring(0, fiftyPercentIndex);
                        UsedTrafficText = @"5";
                        AdditionalText = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit50ReachedText.Substring(fiftyPercentIndex + 5);
                        Brush = warningBrush;
                        IsDataBack = false;
                        Notes = @"50";
                        break;
                    case BandwidthLimitState.Eighty:
                        Title = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit80ReachedTitle;
                        Text = String.Format(System.Globalization.CultureInfo.CurrentCulture, Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit80ReachedText, DailyBandwidthService.TrafficLimit / 1048576, @"1");
                        UsedTrafficText = null;
                        AdditionalText = null;
                        Brush = warningBrush;
                        IsDataBack = false;
                        Notes = @"80";
                        break;
                    case BandwidthLimitState.OneHundred:
                        Title = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit100ReachedTitle;
                        // This uses the same split as the 50% case with the four-character "100%"
                        // marker, so AdditionalText resumes six characters after its start. The
                        // text must contain the marker, or Substring throws.
                        int hundredPercentIndex = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit100ReachedText.IndexOf(@"100%");
                        Text = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit100ReachedText.Substring(0, hundredPercentIndex);
                        UsedTrafficText = @"30";
                        AdditionalText = Vpn.Client.Interface.Common.LocalizedResources.Bandwidth_Limit100ReachedText.Substring(hundredPercentIndex + 6);
                        Brush = errorBrush;
                        IsDataBack = false;
                        Notes = @"100";
                        break;
                }
            }

            // Runs on every navigation after the switch, so Notes reflects the state just handled
            // when one was passed.
            base.TrackUIViewEvent(@"/Bandwidth", Notes);

            this.EventAggregator.GetEvent<Vpn.Client.Interface.Events.MainWindow.ShowAndActivateMainWindowEvent>().Publish();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// DismissDialog runs first, tracking the click with this description and closing the
        /// dialog. Navigation to the purchase view follows, carrying the click's placement and a
        /// bandwidth paywall type.
        /// </summary>
        private void UpgradeNow(Vpn.Client.Interface.Tracking.UIEventDescription description)
        {
            DismissDialog(description);

            var parameters = new NavigationParameters();
            parameters.Add(@"Placement", description.Placement);
            parameters.Add(@"PaywallType", Enums.PaywallType.Bandwidth);

            base.NavigateTo<Views.Purchase.StripeWebView>(parameters);
        }

        #endregion
    }
}
