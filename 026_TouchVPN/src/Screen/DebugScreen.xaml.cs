/*
 * Loads the debug view's XAML and binds it to a view model supplied by the Unity container.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    /// <summary>
    /// DebugScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class DebugScreen : UserControl
    {
        public DebugScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter returns null if DataContext holds anything other than a DebugScreenViewModel,
        /// for example before injection.
        /// </summary>
        [Dependency]
        public DebugScreenViewModel DebugScreenViewModel { get => this.DataContext as DebugScreenViewModel; set => this.DataContext = value; }
    }
}
