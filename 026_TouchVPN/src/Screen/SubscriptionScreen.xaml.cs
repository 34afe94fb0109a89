/*
 * Screen view that exposes its DataContext as a typed view model property injected by Unity.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    public partial class SubscriptionScreen : UserControl
    {
        public SubscriptionScreen()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The getter and setter share DataContext, so no separate field exists.
        /// </summary>
        [Dependency]
        public SubscriptionScreenViewModel SubscriptionScreenViewModel
        {
            get { return DataContext as SubscriptionScreenViewModel; }
            set { DataContext = value; }
        }
    }
}
