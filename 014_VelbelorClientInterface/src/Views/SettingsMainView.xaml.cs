// Written for MainViewModel (no file held this view): the settings screen it opens at the
// split-tunnelling group ("#selectiveNetworkingSettingGroup"), which is the only group it names.
using System.Windows.Controls;
using Unity;
using Velbelor.Client.Interface.ViewModels.Settings;

namespace Velbelor.Client.Interface.Views
{
    public partial class SettingsMainView : UserControl
    {
        public SettingsMainView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal SplitTunnelingViewModel ViewModel
        {
            get => (SplitTunnelingViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
