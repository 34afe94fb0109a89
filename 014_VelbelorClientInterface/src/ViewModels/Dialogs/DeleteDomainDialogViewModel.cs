/*
 * Asks the user to confirm removing a domain. OnNavigatedTo reads the domain string and a callback
 * from the navigation parameters. The delete command stamps the domain onto the event description,
 * tracks it, runs the callback, then closes the dialog.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Tracking;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    internal sealed class DeleteDomainDialogViewModel : DialogViewModel
    {
        private string domain;
        private Action<UIEventDescription> deleteAction;

        public string Domain
        {
            get
            {
                return domain;
            }
            set
            {
                SetProperty(ref domain, value, @"Domain");
            }
        }

        /// <summary>
        /// A new command instance is returned on every read.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new DelegateCommand<UIEventDescription>(Delete);
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            base.TrackUIViewEvent(@"/DeleteDomainDialog", null);
            // Both reads use as, so a missing or wrongly typed entry gives null. Delete needs a
            // non-null callback.
            Domain = navigationContext.Parameters[@"Domain"] as String;
            deleteAction = navigationContext.Parameters[@"Action"] as Action<UIEventDescription>;
        }

        private void Delete(UIEventDescription description)
        {
            description.Parameter = Domain;
            base.TrackUIClickEvent(description);
            deleteAction(description);
            DismissDialog(description);
        }

        public DeleteDomainDialogViewModel()
        {
        }
    }
}
