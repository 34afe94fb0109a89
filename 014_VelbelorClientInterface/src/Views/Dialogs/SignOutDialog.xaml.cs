/*
 * Code-behind for the sign-out dialog: the container injects a SignOutDialogViewModel, which is
 * stored in DataContext so the XAML bindings resolve.
 */
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs;

/// <summary>
/// Interaction logic for SignOutDialog.xaml
/// </summary>
public sealed partial class SignOutDialog
{
	public SignOutDialog()
	{
		InitializeComponent();
	}

	[Dependency]
	internal SignOutDialogViewModel ViewModel
	{
		get => (SignOutDialogViewModel)DataContext;
		set => DataContext = value;
	}
}
