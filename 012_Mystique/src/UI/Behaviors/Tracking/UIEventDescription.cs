using System.Windows;

namespace Mystique.UI.Behaviors.Tracking
{
	/// <summary>
	/// Describes a UI event for the command it is passed to; Parameter is the item the event is
	/// about. A Freezable, so a binding in XAML (CommandParameter) resolves against the element's
	/// DataContext.
	/// </summary>
	public class UIEventDescription : Freezable
	{
		public static readonly DependencyProperty ParameterProperty =
			DependencyProperty.Register(nameof(Parameter), typeof(object), typeof(UIEventDescription));

		public object Parameter
		{
			get => GetValue(ParameterProperty);
			set => SetValue(ParameterProperty, value);
		}

		protected override Freezable CreateInstanceCore()
		{
			return new UIEventDescription();
		}
	}
}
