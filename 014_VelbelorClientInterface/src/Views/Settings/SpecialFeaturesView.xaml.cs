/*
 * Code-behind for the special features user control; it loads its markup and uses the
 * Unity-injected view model as DataContext for bindings.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class SpecialFeaturesView : UserControl
    {
        [Dependency]
        internal SpecialFeaturesViewModel ViewModel
        {
            get => (SpecialFeaturesViewModel)DataContext;
            set => DataContext = value;
        }

        public SpecialFeaturesView()
        {
            this.InitializeComponent();
        }
    }
}
