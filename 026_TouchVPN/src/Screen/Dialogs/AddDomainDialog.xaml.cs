/*
 * Dialog view whose Unity-injected view model becomes its DataContext for XAML bindings.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Dialogs;
using Unity;

namespace TouchVPN.Screen.Dialogs
{
    public partial class AddDomainDialog : UserControl
    {
        public AddDomainDialog()
        {
            InitializeComponent();
        }

        [Dependency]
        public AddDomainDialogViewModel AddDomainDialogViewModel
        {
            // Returns null when DataContext is unset or holds another type.
            get { return DataContext as AddDomainDialogViewModel; }
            set { DataContext = value; }
        }
    }
}
