// Stand-in for Prism's Prism.Services.Dialogs.IDialogParameters and DialogParameters, written from
// the callers in 026: the key/value list handed to a dialog when it opens and back with its result.
using Prism.Common;

namespace Prism.Services.Dialogs;

public interface IDialogParameters
{
    void Add(string key, object? value);

    bool ContainsKey(string key);

    T GetValue<T>(string key);

    bool TryGetValue<T>(string key, out T value);
}

public class DialogParameters : ParametersBase, IDialogParameters
{
}
