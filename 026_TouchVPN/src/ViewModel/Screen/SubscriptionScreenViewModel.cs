using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the Subscription screen, which shows no data of its own.
    /// </summary>
    public class SubscriptionScreenViewModel : BindableBase
    {
    }
}
