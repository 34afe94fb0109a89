// Stand-in for Prism's Prism.Services.Dialogs.IDialogResult, DialogResult and ButtonResult, written
// from the callers in 026: how a dialog closed and what it hands back.
namespace Prism.Services.Dialogs;

public enum ButtonResult
{
    None = 0,
    OK = 1,
    Cancel = 2,
}

public interface IDialogResult
{
    IDialogParameters Parameters { get; }

    ButtonResult Result { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult()
        : this(ButtonResult.None)
    {
    }

    public DialogResult(ButtonResult result)
        : this(result, new DialogParameters())
    {
    }

    public DialogResult(ButtonResult result, IDialogParameters parameters)
    {
        Result = result;
        Parameters = parameters ?? new DialogParameters();
    }

    public IDialogParameters Parameters { get; }

    public ButtonResult Result { get; }
}
