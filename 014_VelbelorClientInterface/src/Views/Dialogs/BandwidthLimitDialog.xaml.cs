/*
 * Code-behind for the bandwidth-limit dialog, exposing its Unity-injected view model as the
 * DataContext used by XAML bindings.
 */
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    public partial class BandwidthLimitDialog : UserControl
    {
        public BandwidthLimitDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects this after construction, and the getter casts DataContext back to the view
        /// model type.
        /// </summary>
        [Dependency]
        internal BandwidthLimitDialogViewModel ViewModel
        {
            get => (BandwidthLimitDialogViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
