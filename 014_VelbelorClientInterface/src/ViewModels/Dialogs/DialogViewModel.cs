/*
 * Base for dialog view models, supplying a dismiss command whose handler first records the click
 * event and then asks the dialog service to close the current dialog.
 */
using Prism.Commands;
using System.Windows.Input;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    internal class DialogViewModel : ClientViewModelBase
    {
        public ICommand DismissDialogCommand
        {
            get
            {
                return new DelegateCommand<UIEventDescription>(DismissDialog);
            }
        }

        protected void DismissDialog(UIEventDescription description)
        {
            base.TrackUIClickEvent(description);
            base.DialogService.DismissDialog();
        }

        public DialogViewModel()
        {
        }
    }
}
