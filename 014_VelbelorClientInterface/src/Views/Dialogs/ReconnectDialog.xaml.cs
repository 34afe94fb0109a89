/*
 * Code-behind for the reconnect dialog: the container injects a ReconnectDialogViewModel, which is
 * stored in DataContext so the XAML bindings resolve.
 */
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs;

/// <summary>
/// Interaction logic for ReconnectDialog.xaml
/// </summary>
public sealed partial class ReconnectDialog
{
	public ReconnectDialog()
	{
		InitializeComponent();
	}

	[Dependency]
	internal ReconnectDialogViewModel ViewModel
	{
		get => (ReconnectDialogViewModel)DataContext;
		set => DataContext = value;
	}
}
