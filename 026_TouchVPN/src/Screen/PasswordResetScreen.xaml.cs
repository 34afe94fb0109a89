/*
 * Screen view whose view model Unity injects after construction and which becomes the DataContext.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    public partial class PasswordResetScreen : UserControl
    {
        public PasswordResetScreen()
        {
            InitializeComponent();
        }

        [Dependency]
        public PasswordResetScreenViewModel PasswordResetScreenViewModel
        {
            // The as cast yields null instead of throwing when the types do not match.
            get { return DataContext as PasswordResetScreenViewModel; }
            set { DataContext = value; }
        }
    }
}
