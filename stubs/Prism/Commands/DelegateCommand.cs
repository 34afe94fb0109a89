// Stand-in for Prism's Prism.Commands.DelegateCommand and DelegateCommand<T>, written from the
// callers in 014 and 026: a command built from an Action (or Action<T>) that always can run.
using System.Windows.Input;

namespace Prism.Commands;

public class DelegateCommand : ICommand
{
    private readonly Action executeMethod;

    public DelegateCommand(Action executeMethod)
    {
        this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
    }

    // No caller passes a condition, so CanExecute never changes and the event is never raised.
#pragma warning disable CS0067
    public event EventHandler? CanExecuteChanged;
#pragma warning restore CS0067

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => executeMethod();
}

public class DelegateCommand<T> : ICommand
{
    private readonly Action<T> executeMethod;

    public DelegateCommand(Action<T> executeMethod)
    {
        this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
    }

#pragma warning disable CS0067
    public event EventHandler? CanExecuteChanged;
#pragma warning restore CS0067

    public bool CanExecute(object? parameter) => true;

    // A missing parameter becomes default(T); any other value must be a T.
    public void Execute(object? parameter) => executeMethod(parameter is null ? default! : (T)parameter);
}
