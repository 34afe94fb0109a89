// Written for the callers in 014 (no file held this view): shows BadRatingViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class BadRatingView : UserControl
    {
        public BadRatingView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal BadRatingViewModel ViewModel
        {
            get => (BadRatingViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
