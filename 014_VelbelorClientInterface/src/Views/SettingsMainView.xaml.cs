// Written for MainViewModel (no file held this view): the settings screen it opens at the
// split-tunnelling group.
using System.Windows.Controls;

namespace Velbelor.Client.Interface.Views
{
    public partial class SettingsMainView : UserControl
    {
        public SettingsMainView()
        {
            InitializeComponent();
        }
    }
}
