// Written for the callers in 014 (no file held this view): shows MainViewModel. The notices the
// application publishes (NotificationMessageEvent) appear in the globe character's speech bubble.
using System.Windows.Controls;
using Prism.Events;
using Unity;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Interface.Events;

namespace Velbelor.Client.Interface.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal MainViewModel ViewModel
        {
            get => (MainViewModel)DataContext;
            set => DataContext = value;
        }

        [Dependency]
        internal IEventAggregator EventAggregator
        {
            set => value.GetEvent<NotificationMessageEvent>().Subscribe(message => Character.Say(message), ThreadOption.UIThread);
        }
    }
}
