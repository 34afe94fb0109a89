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

		// The pointer over the dialog pauses its auto-hide timer, and leaving starts it again.
		MouseEnter += (sender, args) => ViewModel?.MouseEnterCommand.Execute(null);
		MouseLeave += (sender, args) => ViewModel?.MouseLeaveCommand.Execute(null);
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
