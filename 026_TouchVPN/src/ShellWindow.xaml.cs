using System.Windows;
using TouchVPN.ViewModel;
using Unity;

namespace TouchVPN
{
    /// <summary>
    /// The main window: its shell region holds MainScreen or a full-window screen; the screens in
    /// it inherit the ShellViewModel as DataContext unless they have their own.
    /// </summary>
    public partial class ShellWindow : Window
    {
        public ShellWindow()
        {
            InitializeComponent();
        }

        [Dependency]
        public ShellViewModel ShellViewModel
        {
            get => DataContext as ShellViewModel;
            set => DataContext = value;
        }
    }
}
