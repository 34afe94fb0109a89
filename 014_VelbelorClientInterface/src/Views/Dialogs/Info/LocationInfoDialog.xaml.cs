/*
 * Code-behind for the location info dialog: the container injects its LocationInfoDialogViewModel,
 * which is kept in DataContext and cast back when read.
 */
using Velbelor.Client.Interface.ViewModels.Dialogs.Info;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs.Info;

/// <summary>
/// Interaction logic for LocationInfoDialog.xaml
/// </summary>
public sealed partial class LocationInfoDialog
{
	public LocationInfoDialog()
	{
		InitializeComponent();
	}

	[Dependency]
	internal LocationInfoDialogViewModel ViewModel
	{
		get => (LocationInfoDialogViewModel)DataContext;
		set => DataContext = value;
	}
}
