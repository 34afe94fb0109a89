// Written for the callers in 014 (no file held it): an alert with one action button (ActionErrorAlert).
using System.Windows.Input;
using Prism.Regions;

namespace Vpn.Client.Interface.ViewModels.Dialogs
{
    /// <summary>
    /// Adds one action button to the alert. The message and placement are still read by the base
    /// class, which is why OnNavigatedTo calls the base before it reads the two action keys.
    /// </summary>
    public class ActionAlertViewModel : AlertViewModel
    {
        public const string ActionTextKey = "ActionText";
        public const string ActionCommandKey = "ActionCommand";

        private string actionText;
        private ICommand actionCommand;

        public string ActionText
        {
            get => actionText;
            set => SetProperty(ref actionText, value);
        }

        public ICommand ActionCommand
        {
            get => actionCommand;
            set => SetProperty(ref actionCommand, value);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // If the context is null or the value has another type, the ?. and as operators leave
            // the text or command null.
            ActionText = navigationContext?.Parameters[ActionTextKey] as string;
            ActionCommand = navigationContext?.Parameters[ActionCommandKey] as ICommand;
        }
    }
}
