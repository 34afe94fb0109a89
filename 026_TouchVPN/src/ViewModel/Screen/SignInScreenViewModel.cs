using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the SignIn screen, which shows no data of its own.
    /// </summary>
    public class SignInScreenViewModel : BindableBase
    {
    }
}
