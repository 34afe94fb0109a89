/*
 * Customizes the shared AlertService for this client by choosing the error, error-with-action and
 * success dialog views it instantiates, plus a five-second auto-hide delay; the region service is
 * passed straight to the base.
 */
using System;
using Prism.Commands;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Dialogs;

namespace Velbelor.Client.Interface.Services
{
    public sealed class VelbelorAlertService : AlertService
    {
        public VelbelorAlertService(IRegionService regionService)
            :
            base(regionService)
        {
        }

        protected override TimeSpan AutoHideDelay => TimeSpan.FromSeconds(5);

        protected override System.Type ErrorViewType => typeof(Views.Dialogs.ErrorAlert);

        protected override System.Type ErrorWithActionViewType => typeof(Views.Dialogs.ActionErrorAlert);

        protected override System.Type SuccessViewType => typeof(Views.Dialogs.SuccessAlert);
    }
}
