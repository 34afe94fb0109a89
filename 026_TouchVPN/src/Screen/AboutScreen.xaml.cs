/*
 * Loads the about view's XAML and binds it to a view model supplied by the Unity container.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    /// <summary>
    /// AboutScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutScreen : UserControl
    {
        public AboutScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects this property, and it is stored as DataContext so the XAML bindings
        /// resolve against it.
        /// </summary>
        [Dependency]
        public AboutScreenViewModel AboutScreenViewModel { get => this.DataContext as AboutScreenViewModel; set => this.DataContext = value; }
    }
}
