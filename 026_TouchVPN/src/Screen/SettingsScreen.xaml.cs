/*
 * Screen view whose DataContext is set when Unity injects its view model property.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    public partial class SettingsScreen : UserControl
    {
        public SettingsScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity fills this after the constructor runs.
        /// </summary>
        [Dependency]
        public SettingsScreenViewModel SettingsScreenViewModel
        {
            get { return DataContext as SettingsScreenViewModel; }
            set { DataContext = value; }
        }
    }
}
