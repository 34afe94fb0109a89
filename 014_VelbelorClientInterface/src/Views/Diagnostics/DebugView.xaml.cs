/*
 * Code-behind for the debug view: the container injects a DebugViewModel, which is stored as and
 * read back from DataContext.
 */
using Velbelor.Client.Interface.ViewModels.Diagnostics;
using Unity;

namespace Velbelor.Client.Interface.Views.Diagnostics;

/// <summary>
/// Interaction logic for DebugView.xaml
/// </summary>
public partial class DebugView
{
	public DebugView()
	{
		InitializeComponent();
	}

	[Dependency]
	internal DebugViewModel ViewModel
	{
		get => (DebugViewModel)DataContext;
		set => DataContext = value;
	}
}
