// Written for the callers in 014 (no file held it): the view model of ConfirmationDialog. The confirmation service
// hands the texts and a callback (ResultKey) that receives true when the user confirms and false
// when the dialog is left any other way.
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Tracking;

namespace Vpn.Client.Interface.ViewModels.Dialogs
{
    public class ConfirmationDialogViewModel : ClientViewModelBase
    {
        public const string TitleKey = "Title";
        public const string TextKey = "Text";
        public const string ConfirmTextKey = "ConfirmText";
        public const string CancelTextKey = "CancelText";
        public const string ResultKey = "Result";

        private string title;
        private string text;
        private string confirmText;
        private string cancelText;
        /// <summary>
        /// Holds the caller's callback. Each use takes it out with Interlocked.Exchange, so it runs
        /// at most once per navigation, whether the user answers or the dialog is left.
        /// </summary>
        private Action<bool> result;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string ConfirmText
        {
            get => confirmText;
            set => SetProperty(ref confirmText, value);
        }

        public string CancelText
        {
            get => cancelText;
            set => SetProperty(ref cancelText, value);
        }

        /// <summary>
        /// The view passes a UIEventDescription as the command parameter. Answer uses it only for
        /// click tracking.
        /// </summary>
        public ICommand ConfirmCommand => new DelegateCommand<UIEventDescription>(description => Answer(description, true));

        public ICommand CancelCommand => new DelegateCommand<UIEventDescription>(description => Answer(description, false));

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            Title = navigationContext?.Parameters[TitleKey] as string;
            Text = navigationContext?.Parameters[TextKey] as string;
            ConfirmText = navigationContext?.Parameters[ConfirmTextKey] as string;
            CancelText = navigationContext?.Parameters[CancelTextKey] as string;
            // Stores the placement parameter in Notes, the same way AlertViewModel does.
            Notes = navigationContext?.Parameters[Parameters.Placement] as string;
            result = navigationContext?.Parameters[ResultKey] as Action<bool>;
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            // Runs when the dialog is left, for example when DialogService.DismissDialog calls
            // OnNavigatedFrom on the popup's view models. If Answer already took the callback,
            // Exchange returns null and false is not sent.
            Interlocked.Exchange(ref result, null)?.Invoke(false);
        }

        private void Answer(UIEventDescription description, bool confirmed)
        {
            TrackUIClickEvent(description);
            // The callback is taken and run before DismissDialog, so the OnNavigatedFrom that
            // DismissDialog triggers finds null. In the other order, the user's answer would first
            // be reported as false.
            Interlocked.Exchange(ref result, null)?.Invoke(confirmed);
            DialogService.DismissDialog();
        }
    }
}
