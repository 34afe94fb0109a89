/*
 * Code-behind for a terms dialog; the accept button gives the dialog a true result.
 */
using System.Windows;

namespace TouchVPN.Control;

/// <summary>
///     Логика взаимодействия для TermsOfService.xaml
/// </summary>
public partial class TermsOfService
{
    public TermsOfService()
    {
        InitializeComponent();
    }

    private void AcceptButtonClick(object sender, RoutedEventArgs e)
    {
        // Runs on the application's UI dispatcher before setting DialogResult.
        Application.Current.Dispatcher.Invoke(() => { DialogResult = true; });
    }
}
