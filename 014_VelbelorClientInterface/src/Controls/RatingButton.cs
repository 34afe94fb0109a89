/*
 * Declares a button primitive that carries an inactive drawing, an active drawing and an
 * IsSelected flag as dependency properties, all with empty or false defaults; the class holds no
 * logic that reads them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Velbelor.Client.Interface.Controls
{
	public class RatingButton : ButtonBase
	{
		public static readonly DependencyProperty InactiveDrawingProperty = DependencyProperty.Register(
			"InactiveDrawing",
			typeof (DrawingImage),
			typeof (RatingButton),
			new PropertyMetadata(null));

		public static readonly DependencyProperty ActiveDrawingProperty = DependencyProperty.Register(
			"ActiveDrawing",
			typeof (DrawingImage),
			typeof (RatingButton),
			new PropertyMetadata(null));

		/// <summary>
		/// Uses plain metadata, so a binding to it is one-way unless the binding asks for two-way.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected", 
			typeof (bool), 
			typeof (RatingButton),
			new PropertyMetadata(false));

		public bool IsSelected
		{
			get { return (bool) GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public DrawingImage InactiveDrawing
		{
			get { return (DrawingImage) GetValue(InactiveDrawingProperty); }
			set { SetValue(InactiveDrawingProperty, value); }
		}

		public DrawingImage ActiveDrawing
		{
			get { return (DrawingImage) GetValue(ActiveDrawingProperty); }
			set { SetValue(ActiveDrawingProperty, value); }
		}
	}
}
