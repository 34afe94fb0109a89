// Stand-in for Prism's Prism.Services.Dialogs.IDialogWindow, written from the callers in 026: the
// window that hosts a dialog view (a Window implements every member but Result).
using System.ComponentModel;
using System.Windows;

namespace Prism.Services.Dialogs;

public interface IDialogWindow
{
    object Content { get; set; }

    object DataContext { get; set; }

    Window Owner { get; set; }

    IDialogResult Result { get; set; }

    event EventHandler Closed;

    event CancelEventHandler Closing;

    void Close();

    bool? ShowDialog();
}
