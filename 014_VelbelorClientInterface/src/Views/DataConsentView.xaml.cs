// Written for the callers in 014 (no file held this view): shows DataConsentViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class DataConsentView : UserControl
    {
        public DataConsentView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal DataConsentViewModel ViewModel
        {
            get => (DataConsentViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
