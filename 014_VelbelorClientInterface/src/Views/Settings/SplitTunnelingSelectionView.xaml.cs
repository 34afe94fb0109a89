using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class SplitTunnelingSelectionView
    {
        // The navigation keys SplitTunnelingViewModel hands to this view's model: which list
        // (SplitTunnelingSelectionType), whether the on/off choice changed, and the action that
        // applies it.
        public const string NavigationParamKey = "SplitTunnelingSelectionType";
        public const string NavigationSelectionChangedKey = "SplitTunnelingIsSelectionChanged";
        public const string NavigationBackHandlerKey = "ApplyChangesAction";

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
