/*
 * Code-behind that loads the advanced settings markup and takes its view model from Unity through
 * property injection after construction.
 */
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class AdvancedSettingsView
    {
        [Dependency]
        internal AdvancedSettingsViewModel ViewModel
        {
            // The cast throws if DataContext holds another type; null stays null.
            get => (AdvancedSettingsViewModel)DataContext;
            set => DataContext = value;
        }

        public AdvancedSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
