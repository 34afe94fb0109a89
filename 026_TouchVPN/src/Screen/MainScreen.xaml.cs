/*
 * Loads the main view's XAML; unlike the other screens, it declares no injected view model.
 */
using System.Windows.Controls;

namespace TouchVPN.Screen
{
    /// <summary>
    /// MainScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class MainScreen : UserControl
    {
        public MainScreen()
        {
            InitializeComponent();
        }
    }
}
