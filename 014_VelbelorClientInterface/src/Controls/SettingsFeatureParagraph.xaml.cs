/*
 * Code-behind for a XAML user control that holds a title and a body text as dependency properties,
 * both null by default, and only loads its markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velbelor.Client.Interface.Controls
{
	/// <summary>
	/// Interaction logic for SettingsFeatureParagraph.xaml
	/// </summary>
	public partial class SettingsFeatureParagraph : UserControl
	{
		/// <summary>
		/// Neither property has a change callback, so the class does not react to updates itself.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title",
			typeof (string),
			typeof (SettingsFeatureParagraph),
			new PropertyMetadata(null));

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof (string),
			typeof (SettingsFeatureParagraph),
			new PropertyMetadata(null));

		public SettingsFeatureParagraph()
		{
			InitializeComponent();
		}

		public string Title
		{
			get { return (string) GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string Text
		{
			get { return (string) GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
	}
}
