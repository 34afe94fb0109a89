/*
 * Loads the loading view's XAML and binds it to a view model supplied by the Unity container.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    /// <summary>
    /// LoadingScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class LoadingScreen : UserControl
    {
        public LoadingScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects this property, so the view model is present only when the screen is built
        /// through the container.
        /// </summary>
        [Dependency]
        public LoadingScreenViewModel LoadingScreenViewModel { get => this.DataContext as LoadingScreenViewModel; set => this.DataContext = value; }
    }
}
