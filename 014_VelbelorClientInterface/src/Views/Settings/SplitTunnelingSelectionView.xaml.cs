using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class SplitTunnelingSelectionView
    {
        [Dependency]
        internal SplitTunnelingSelectionViewModel ViewModel
        {
            // Throws InvalidCastException if the data context, set locally or inherited, is
            // another type.
            get => (SplitTunnelingSelectionViewModel)DataContext;
            set => DataContext = value;
        }

        public SplitTunnelingSelectionView()
        {
            this.InitializeComponent();
        }
    }
}
