using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the PasswordReset screen, which shows no data of its own.
    /// </summary>
    public class PasswordResetScreenViewModel : BindableBase
    {
    }
}
