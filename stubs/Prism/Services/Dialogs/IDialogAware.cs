// Stand-in for Prism's Prism.Services.Dialogs.IDialogAware, written from the callers in 026: the
// view model of a dialog view; it asks to close through RequestClose.
namespace Prism.Services.Dialogs;

public interface IDialogAware
{
    string Title { get; }

    event Action<IDialogResult> RequestClose;

    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);
}
