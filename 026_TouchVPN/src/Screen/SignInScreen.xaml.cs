/*
 * Screen view whose view model Unity injects and stores as its DataContext.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    public partial class SignInScreen : UserControl
    {
        public SignInScreen()
        {
            InitializeComponent();
        }

        [Dependency]
        public SignInScreenViewModel SignInScreenViewModel
        {
            // Reads back the DataContext, or null if it is not this view model.
            get { return DataContext as SignInScreenViewModel; }
            set { DataContext = value; }
        }
    }
}
