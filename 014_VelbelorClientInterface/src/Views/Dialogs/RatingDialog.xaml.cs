using Velbelor.Client.Interface.ViewModels.Dialogs;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs;

/// <summary>
/// Interaction logic for RatingDialog.xaml
/// </summary>
public sealed partial class RatingDialog
{
	public RatingDialog()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Unity sets this after InitializeComponent, and the bindings read it through DataContext.
	/// </summary>
	[Dependency]
	internal RatingDialogViewModel ViewModel
	{
		get => (RatingDialogViewModel)DataContext;
		set => DataContext = value;
	}
}
