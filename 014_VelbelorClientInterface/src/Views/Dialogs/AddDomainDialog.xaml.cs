/*
 * Code-behind for the add-domain dialog, exposing its Unity-injected view model as the DataContext
 * used by XAML bindings.
 */
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    public sealed partial class AddDomainDialog : UserControl
    {
        public AddDomainDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects this after construction, and the getter casts DataContext back to the view
        /// model type.
        /// </summary>
        [Dependency]
        internal AddDomainDialogViewModel ViewModel
        {
            get => (AddDomainDialogViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
