/*
 * Code-behind for a WPF dialog whose Unity-injected view model becomes its DataContext for
 * bindings.
 */
using System.Windows.Controls;
using Unity;
using Vpn.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    public partial class ActionErrorAlert : UserControl
    {
        public ActionErrorAlert()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity sets this after construction, and the getter casts DataContext back to the view
        /// model type.
        /// </summary>
        [Dependency]
        internal ActionAlertViewModel ViewModel
        {
            get => (ActionAlertViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
