/*
 * Code-behind for the general settings user control, which loads its markup and binds to a view
 * model Unity injects.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class GeneralSettingsView : UserControl
    {
        [Dependency]
        internal GeneralSettingsViewModel ViewModel
        {
            get => (GeneralSettingsViewModel)DataContext;
            // Unity's injection lands here, so bindings see the model only after construction.
            set => DataContext = value;
        }

        public GeneralSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
