/*
 * Code-behind for the error alert: the container injects an AlertViewModel, which is held as the
 * DataContext for bindings.
 */
using Unity;
using Vpn.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs;

/// <summary>
/// Interaction logic for ErrorAlert.xaml
/// </summary>
public sealed partial class ErrorAlert
{
	public ErrorAlert()
	{
		InitializeComponent();
	}

	[Dependency]
	internal AlertViewModel ViewModel
	{
		get => (AlertViewModel)DataContext;
		set => DataContext = value;
	}
}
