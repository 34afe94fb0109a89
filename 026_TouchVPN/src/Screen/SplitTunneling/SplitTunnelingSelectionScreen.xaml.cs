/*
 * Screen view whose view model Unity injects through the Dependency property, which stores it as
 * the DataContext.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.SplitTunneling;
using Unity;

namespace TouchVPN.Screen.SplitTunneling
{
    public partial class SplitTunnelingSelectionScreen : UserControl
    {
        public SplitTunnelingSelectionScreen()
        {
            // Builds the controls declared in XAML before any view model arrives.
            InitializeComponent();
        }

        [Dependency]
        public SplitTunnelingSelectionViewModel SplitTunnelingSelectionViewModel
        {
            get { return DataContext as SplitTunnelingSelectionViewModel; }
            set { DataContext = value; }
        }
    }
}
