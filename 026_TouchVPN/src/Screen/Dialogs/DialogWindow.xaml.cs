/*
 * Window that Prism's dialog service can host, carrying the dialog outcome in Result.
 */
using System.Windows;
using Prism.Services.Dialogs;

namespace TouchVPN.Screen.Dialogs
{
    public partial class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        public IDialogResult Result { get; set; }
    }
}
