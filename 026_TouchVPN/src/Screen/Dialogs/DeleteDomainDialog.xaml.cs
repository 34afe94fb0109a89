/*
 * Sealed dialog view that takes its view model through Unity property injection and binds to it.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Dialogs;
using Unity;

namespace TouchVPN.Screen.Dialogs
{
    public sealed partial class DeleteDomainDialog : UserControl
    {
        public DeleteDomainDialog()
        {
            InitializeComponent();
        }

        [Dependency]
        public DeleteDomainDialogViewModel DeleteDomainDialogViewModel
        {
            get { return DataContext as DeleteDomainDialogViewModel; }
            // Setting this replaces the object that the XAML bindings resolve against.
            set { DataContext = value; }
        }
    }
}
