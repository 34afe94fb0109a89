/*
 * Backs a dialog that confirms removal of a domain, whose name arrives under "domain" and is
 * exposed for display. Delete closes with OK and dismiss closes with Cancel; both return empty
 * parameters, so the caller can tell them apart only by the button result.
 */
using System;
using System.Windows.Input;
using TouchVPN.Properties;
using Mystique.Shared;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace TouchVPN.ViewModel.Dialogs
{
    public sealed class DeleteDomainDialogViewModel : BindableBase, IDialogAware
    {
        public event Action<IDialogResult> RequestClose;

        private string domain;

        public ICommand DeleteCommand => new DelegateCommand(Delete);

        public ICommand DismissDialogCommand => new DelegateCommand(DismissDialog);

        public string Domain
        {
            get { return domain; }
            set { SetProperty(ref domain, value); }
        }

        public string Title => string.Empty;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Check.NotNull(parameters, nameof(parameters));
            this.Domain = parameters.GetValue<string>("domain");
        }

        private void Delete()
        {
            // The domain is not sent back; the caller must keep track of which one it asked about.
            RequestClose.Invoke(new DialogResult(ButtonResult.OK, new DialogParameters()));
        }

        private void DismissDialog()
        {
            RequestClose.Invoke(new DialogResult(ButtonResult.Cancel, new DialogParameters()));
        }
    }
}
