/*
 * Code-behind for a XAML user control that exposes a title, a subtitle, a trial prefix, three
 * flags, a command and a subtitle style as dependency properties. Beyond loading its markup in the
 * constructor, it has no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Velbelor.Client.Interface.Controls
{
	/// <summary>
	/// Interaction logic for SelectionButton.xaml
	/// </summary>
	public partial class SelectionButton : UserControl
	{
		/// <summary>
		/// The string properties default to null and have no change callback, so the class itself
		/// does not react to their updates.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title",
			typeof (string),
			typeof (SelectionButton),
			new PropertyMetadata(null));

		public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(
			"Subtitle", 
			typeof (string), 
			typeof (SelectionButton),
			new PropertyMetadata(null));

		public static readonly DependencyProperty TrialPrefixProperty = DependencyProperty.Register(
			"TrialPrefix",
			typeof(string),
			typeof(SelectionButton),
			new PropertyMetadata(null));

		/// <summary>
		/// IsSelected, IsBestValue and IsTrial bind two-way by default, so a binding that gives no
		/// mode writes changes made inside the control back to its source.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected",
			typeof (bool),
			typeof (SelectionButton),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty IsBestValueProperty = DependencyProperty.Register(
			"IsBestValue",
			typeof(bool),
			typeof(SelectionButton),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty IsTrialProperty = DependencyProperty.Register(
			"IsTrial",
			typeof(bool),
			typeof(SelectionButton),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Uses plain metadata, unlike the three flags, so a binding to it is one-way by default.
		/// </summary>
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command",
			typeof (ICommand),
			typeof (SelectionButton),
			new PropertyMetadata(null));

		public static readonly DependencyProperty SubtitleStyleProperty = DependencyProperty.Register(
			"SubtitleStyle", 
			typeof (Style),
			typeof (SelectionButton),
			new PropertyMetadata(null));

		public SelectionButton()
		{
			// InitializeComponent loads the control's XAML markup; without it the control has no
			// content.
			InitializeComponent();
		}

		public Style SubtitleStyle
		{
			get { return (Style) GetValue(SubtitleStyleProperty); }
			set { SetValue(SubtitleStyleProperty, value); }
		}

		public ICommand Command
		{
			get { return (ICommand) GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public string Title
		{
			get { return (string) GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string TrialPrefix
		{
			get { return (string) GetValue(TrialPrefixProperty); }
			set { SetValue(TrialPrefixProperty, value); }
		}

		public string Subtitle
		{
			get { return (string) GetValue(SubtitleProperty); }
			set { SetValue(SubtitleProperty, value); }
		}

		public bool IsSelected
		{
			get { return (bool) GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public bool IsBestValue
		{
			get { return (bool) GetValue(IsBestValueProperty); }
			set { SetValue(IsBestValueProperty, value); }
		}

		public bool IsTrial
		{
			get { return (bool)GetValue(IsTrialProperty); }
			set { SetValue(IsTrialProperty, value); }
		}
	}
}
