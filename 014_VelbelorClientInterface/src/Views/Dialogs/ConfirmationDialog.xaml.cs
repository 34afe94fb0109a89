/*
 * Code-behind for the confirmation dialog, exposing its Unity-injected view model as the
 * DataContext used by XAML bindings.
 */
using System.Windows.Controls;
using Unity;
using Vpn.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    public partial class ConfirmationDialog : UserControl
    {
        public ConfirmationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects this after construction, and the getter casts DataContext back to the view
        /// model type.
        /// </summary>
        [Dependency]
        internal ConfirmationDialogViewModel ViewModel
        {
            get => (ConfirmationDialogViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
