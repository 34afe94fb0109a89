// Written for the callers in 014 (no file held it): the view model of an alert view (ErrorAlert, SuccessAlert); the
// alert service hands the message under MessageKey.
using Prism.Regions;

namespace Vpn.Client.Interface.ViewModels.Dialogs
{
    public class AlertViewModel : ClientViewModelBase
    {
        public const string MessageKey = "Message";

        private string message;

        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            Message = navigationContext?.Parameters[MessageKey] as string;
            Notes = navigationContext?.Parameters[Parameters.Placement] as string;
        }
    }
}
