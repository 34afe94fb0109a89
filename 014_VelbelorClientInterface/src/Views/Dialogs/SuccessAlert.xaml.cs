/*
 * Code-behind for the success alert: the container injects an AlertViewModel, which is held as the
 * DataContext for bindings.
 */
using Unity;
using Vpn.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs;

/// <summary>
/// Interaction logic for SuccessAlert.xaml
/// </summary>
public sealed partial class SuccessAlert
{
	public SuccessAlert()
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
