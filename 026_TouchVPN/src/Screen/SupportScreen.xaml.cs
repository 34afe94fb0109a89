/*
 * Screen view backed by a view model that Unity injects and stores in DataContext.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    public partial class SupportScreen : UserControl
    {
        public SupportScreen()
        {
            InitializeComponent();
        }

        [Dependency]
        public SupportScreenViewModel SupportScreenViewModel
        {
            get { return DataContext as SupportScreenViewModel; }
            // Replacing the value rebinds the XAML to the new view model.
            set { DataContext = value; }
        }
    }
}
