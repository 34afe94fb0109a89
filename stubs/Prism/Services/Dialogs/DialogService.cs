// Stand-in for Prism's Prism.Services.Dialogs.IDialogService and DialogService, written from the
// callers in 026. ShowDialog resolves the dialog window (registered as IDialogWindow) and the dialog
// view registered under the name (Unity: RegisterType<object, TView>(name)); the view's DataContext
// is its IDialogAware view model. The view model's RequestClose stores the result and closes the
// window; on close the view model is told and the callback gets the result.
using System.ComponentModel;
using System.Windows;
using Prism.Ioc;

namespace Prism.Services.Dialogs;

public interface IDialogService
{
    /// <summary>Opens the named dialog modally; callback gets its result once it closed.</summary>
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

public class DialogService : IDialogService
{
    private readonly IContainerProvider container;

    public DialogService(IContainerProvider container)
    {
        this.container = container ?? throw new ArgumentNullException(nameof(container));
    }

    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        var window = (IDialogWindow)container.Resolve(typeof(IDialogWindow));
        if (container.Resolve(typeof(object), name) is not FrameworkElement content)
            throw new InvalidOperationException($"No dialog view is registered under '{name}'.");
        if (content.DataContext is not IDialogAware viewModel)
            throw new InvalidOperationException($"The DataContext of dialog '{name}' does not implement IDialogAware.");

        window.Content = content;
        window.DataContext = viewModel;

        void OnRequestClose(IDialogResult result)
        {
            window.Result = result;
            window.Close();
        }

        void OnClosing(object? sender, CancelEventArgs e)
        {
            if (!viewModel.CanCloseDialog())
                e.Cancel = true;
        }

        void OnClosed(object? sender, EventArgs e)
        {
            window.Closing -= OnClosing;
            window.Closed -= OnClosed;
            viewModel.RequestClose -= OnRequestClose;
            viewModel.OnDialogClosed();
            window.Result ??= new DialogResult();
            callback?.Invoke(window.Result);
            window.DataContext = null!;
            window.Content = null!;
        }

        viewModel.RequestClose += OnRequestClose;
        window.Closing += OnClosing;
        window.Closed += OnClosed;

        viewModel.OnDialogOpened(parameters ?? new DialogParameters());

        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
        if (window.Owner == null && owner != null && !ReferenceEquals(owner, window))
            window.Owner = owner;

        window.ShowDialog();
    }
}
