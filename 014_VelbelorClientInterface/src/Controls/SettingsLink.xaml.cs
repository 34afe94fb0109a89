/*
 * Code-behind for a XAML user control that holds a title, a command and a command parameter as
 * dependency properties, and only loads its markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Velbelor.Client.Interface.Controls
{
	/// <summary>
	/// Interaction logic for SettingsLink.xaml
	/// </summary>
	public partial class SettingsLink : UserControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title",
			typeof (string),
			typeof (SettingsLink),
			new PropertyMetadata(null));

		/// <summary>
		/// Plain metadata, so a binding to it is one-way by default.
		/// </summary>
		public static readonly DependencyProperty LinkCommandProperty = DependencyProperty.Register(
			"LinkCommand",
			typeof (ICommand),
			typeof (SettingsLink),
			new PropertyMetadata(null));

		/// <summary>
		/// Typed as object so that any value can be handed along with the command; it defaults to
		/// null.
		/// </summary>
		public static readonly DependencyProperty LinkCommandParameterProperty = DependencyProperty.Register(
			"LinkCommandParameter",
			typeof (object),
			typeof (SettingsLink),
			new PropertyMetadata(null));

		public SettingsLink()
		{
			InitializeComponent();
		}

		public object LinkCommandParameter
		{
			get { return GetValue(LinkCommandParameterProperty); }
			set { SetValue(LinkCommandParameterProperty, value); }
		}

		public string Title
		{
			get { return (string) GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public ICommand LinkCommand
		{
			get { return (ICommand) GetValue(LinkCommandProperty); }
			set { SetValue(LinkCommandProperty, value); }
		}
	}
}
