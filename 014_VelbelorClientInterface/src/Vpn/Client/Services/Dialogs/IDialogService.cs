// Written for the callers in 014 (no file held it): shows a view as the dialog over the main window; onClosed runs
// when it is dismissed.
using System;
using Prism.Regions;

namespace Vpn.Client.Services.Dialogs
{
    public interface IDialogService
    {
        void Show<TView>();

        void Show<TView>(NavigationParameters parameters);

        void Show<TView>(NavigationParameters parameters, Action onClosed);

        void DismissDialog();
    }
}
