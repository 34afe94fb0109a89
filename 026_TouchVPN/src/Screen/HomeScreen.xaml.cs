/*
 * Loads the home view's XAML and binds it to a view model supplied by the Unity container.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    /// <summary>
    /// HomeScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class HomeScreen : UserControl
    {
        public HomeScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is no backing field: the view model lives only in DataContext, so setting it also
        /// rebinds the view.
        /// </summary>
        [Dependency]
        public HomeScreenViewModel HomeScreenViewModel { get => this.DataContext as HomeScreenViewModel; set => this.DataContext = value; }
    }
}
