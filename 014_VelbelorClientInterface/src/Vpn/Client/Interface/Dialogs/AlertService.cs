// Written for the callers in 014 (no file held it): shows alerts in the main window's alert region and hides each after
// AutoHideDelay (a newer alert replaces the one shown). The product names the views and the delay.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Foundation.Annotations;
using Prism.Regions;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.ViewModels.Dialogs;
using Vpn.Client.Services.Dialogs;

namespace Vpn.Client.Interface.Dialogs
{
    /// <summary>
    /// Shows an alert by handing IRegionService.Show a view type and a parameter set (message and
    /// placement, plus action text and command for the action form) for the region named
    /// AlertRegion, then clears that region once the subclass's AutoHideDelay has passed. Each Show
    /// swaps in a fresh CancellationTokenSource and cancels the one before it. An earlier alert's
    /// pending clear therefore stops, and only the newest alert's timer clears the region.
    /// Subclasses supply the delay and the three view types.
    /// </summary>
    public abstract class AlertService : IAlertService
    {
        public const string AlertRegionName = "AlertRegion";

        private readonly IRegionService regionService;
        /// <summary>
        /// Shared by overlapping Show calls: the token source of the alert whose hide timer is
        /// still running, replaced atomically by Interlocked.Exchange.
        /// </summary>
        private CancellationTokenSource hideCancellation;

        protected AlertService(IRegionService regionService)
        {
            this.regionService = Check.NotNull(regionService, nameof(regionService));
        }

        /// <summary>
        /// Task.Delay rejects negative values other than Timeout.InfiniteTimeSpan; an infinite
        /// delay keeps the alert until a newer one replaces it.
        /// </summary>
        protected abstract TimeSpan AutoHideDelay { get; }

        protected abstract Type ErrorViewType { get; }

        protected abstract Type ErrorWithActionViewType { get; }

        protected abstract Type SuccessViewType { get; }

        public void ShowError(string message, string placement) =>
            Show(ErrorViewType, CreateParameters(message, placement));

        public void ShowSuccess(string message, string placement) =>
            Show(SuccessViewType, CreateParameters(message, placement));

        public void ShowErrorWithAction(string message, string actionText, ICommand actionCommand, string placement)
        {
            var parameters = CreateParameters(message, placement);
            // The action form adds these two keys to the same base parameters the plain forms use.
            parameters.Add(ActionAlertViewModel.ActionTextKey, actionText);
            parameters.Add(ActionAlertViewModel.ActionCommandKey, actionCommand);
            Show(ErrorWithActionViewType, parameters);
        }

        private static NavigationParameters CreateParameters(string message, string placement) =>
            new NavigationParameters
            {
                { AlertViewModel.MessageKey, message },
                { Parameters.Placement, placement },
            };

        /// <summary>
        /// Callers return at once, before the hide. Example: alert A is shown, and alert B comes 2
        /// s later; B's Exchange returns A's source and cancels it, A's wait throws and A returns,
        /// so B stays for its full delay.
        /// </summary>
        private async void Show(Type viewType, NavigationParameters parameters)
        {
            var cancellation = new CancellationTokenSource();
            Interlocked.Exchange(ref hideCancellation, cancellation)?.Cancel();
            regionService.Show(AlertRegionName, viewType, parameters);

            try
            {
                await Task.Delay(AutoHideDelay, cancellation.Token);
            }
            catch (TaskCanceledException)
            {
                // A cancelled wait means a newer alert now owns the region, so clearing it here
                // would remove that alert.
                return;
            }

            regionService.Clear(AlertRegionName);
        }
    }
}
