/*
 * Renders a marked-up string as a row of elements inside the template's RootPanel. Plain runs
 * become TextBlocks, and each [[key=value&...]] token becomes a styled Button that opens a URL
 * through the browser service. AddNoBreakSpaces rewrites the text so that a split on ordinary
 * spaces separates runs from link tokens, and ApplyTextInternal builds one element per part.
 * Building runs when the template is applied and again on each later Text change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Velbelor.Client.Interface.Services;
using Vpn.Client.Services.Browser;

namespace Velbelor.Client.Interface.Controls
{
	public class CompositeTextPresenter : ContentControl
	{
		/// <summary>
		/// Each change re-parses the text, but only once the template supplies RootPanel; a value
		/// set earlier is rendered by OnApplyTemplate.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(CompositeTextPresenter),
			new PropertyMetadata(default(string), OnTextChanged));

		/// <summary>
		/// Read only when parts are created, and no change callback is registered, so changing this
		/// or LinkStyle later does not restyle existing parts.
		/// </summary>
		public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register(
			"TextStyle", 
			typeof(Style), 
			typeof(CompositeTextPresenter),
			new PropertyMetadata(default(Style), null));

		public static readonly DependencyProperty LinkStyleProperty = DependencyProperty.Register(
			"LinkStyle", 
			typeof(Style), 
			typeof(CompositeTextPresenter),
			new PropertyMetadata(default(Style), null));

		/// <summary>
		/// Registered on this type behind a new CLR property, so setting it through this class
		/// leaves the inherited UIElement visibility alone and is instead copied to each created
		/// part.
		/// </summary>
		public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register(
			"Visibility",
			typeof(Visibility),
			typeof(CompositeTextPresenter),
			new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));

		private readonly IBrowserService _browserService;

		private readonly IExternalLinkCatalog _externalLinkCatalog;

		/// <summary>
		/// Elements this control added to RootPanel, kept so a rebuild can remove them without
		/// touching the panel's other children.
		/// </summary>
		private readonly List<UIElement> _children;

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public Style TextStyle
		{
			get { return (Style)GetValue(TextStyleProperty); }
			set { SetValue(TextStyleProperty, value); }
		}

		public Style LinkStyle
		{
			get { return (Style)GetValue(LinkStyleProperty); }
			set { SetValue(LinkStyleProperty, value); }
		}

		public new Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}

		static CompositeTextPresenter()
		{
			// Makes the control find its default style, and with it the template holding
			// RootPanel, by its own type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CompositeTextPresenter), new FrameworkPropertyMetadata(typeof(CompositeTextPresenter)));
		}

		public CompositeTextPresenter()
		{
			_children = new List<UIElement>();
			_browserService = DesignerProperties.GetIsInDesignMode(this) ? null : CommonServiceLocator.ServiceLocator.Current.GetInstance<IBrowserService>();
			_externalLinkCatalog = DesignerProperties.GetIsInDesignMode(this) ? null : CommonServiceLocator.ServiceLocator.Current.GetInstance<IExternalLinkCatalog>();
		}

		private static string AddNoBreakSpaces(string text)
		{
			if (text == null)
			{
				return string.Empty;
			}

			// Spaces become U+00A0 before the split below, and an ordinary space is inserted before
			// each "[[" and after each "]]". An unmatched "[[" ends the scan.
			string result = text.Replace(" ", "\x00A0");
			int index = 0;
			// Example: "Read [[text=our terms&name=Terms]] now" becomes "Read·
			// [[text=our·terms&name=Terms]] ·now", with · standing for U+00A0, which splits into
			// "Read·", the link token and "·now".
			do
			{
				index = result.IndexOf("[[", index, StringComparison.Ordinal);
				if (index != -1)
				{
					// After the insert, index++ points at the first '[' that moved right by one,
					// so the search for "]]" starts inside the token.
					result = result.Insert(index++, " ");
					index = result.IndexOf("]]", index, StringComparison.OrdinalIgnoreCase);
					if (index != -1)
					{
						index += 2;
						result = result.Insert(index, " ");
					}
				}
			}
			while (index != -1);

			return result;
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((CompositeTextPresenter) d).ApplyText();
		}

		private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((CompositeTextPresenter) d).UpdateTextPartsVisibility();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			ApplyTextInternal();
		}

		public void UpdateTextPartsVisibility()
		{
			foreach (UIElement child in _children)
			{
				child.Visibility = Visibility;
			}
		}

		private void ApplyText()
		{
			if (GetTemplateChild("RootPanel") != null)
			{
				ApplyTextInternal();
			}
		}

		private void ApplyTextInternal()
		{
			Panel rootPanel = (Panel) GetTemplateChild("RootPanel");

			if (rootPanel == null)
			{
				throw new System.NotSupportedException("Template does not have 'RootPanel' element with type System.Windows.Controls.Panel");
			}

			_children.ForEach(element => rootPanel.Children.Remove(element));

			string preprocessedText = AddNoBreakSpaces(Text);

			// Text that starts or ends with a link yields an empty part here, which becomes an
			// empty TextBlock.
			string[] dividedText = preprocessedText.Split(' ');

			foreach (string part in dividedText)
			{
				UIElement uiElement;

				if (part.StartsWith("[[", StringComparison.OrdinalIgnoreCase))
				{
					uiElement = CreateHyperlink(part);
				}
				else if (part.Equals("*", StringComparison.OrdinalIgnoreCase))
				{
					// A lone "*" between two links adds no element, so the links sit next to each
					// other, while "_" adds a no-break space instead.
					continue;
				}
				else if (part.Equals("_", StringComparison.OrdinalIgnoreCase))
				{
					uiElement = CreateTextBlock("\x00A0");
				}
				else
				{
					uiElement = CreateTextBlock(part);
				}

				rootPanel.Children.Add(uiElement);
				_children.Add(uiElement);
			}

			UpdateTextPartsVisibility();
		}

		private UIElement CreateTextBlock(string part)
		{
			return new TextBlock
			{
				Text = part,
				Style = TextStyle,
			};
		}

		/// <summary>
		/// Strips the first two and last two characters, then reads '&amp;'-separated key=value pairs.
		/// "text" and "name" are required, so a missing key throws KeyNotFoundException. A pair
		/// without '=' throws IndexOutOfRangeException. For a repeated key, the last value wins.
		/// </summary>
		private UIElement CreateHyperlink(string text)
		{
			Button button = new Button();
			Dictionary<string, string> values = new Dictionary<string, string>();

			// Example: "[[text=our·terms&name=Terms]]" gives text "our·terms" and name "Terms". A
			// value containing '=' keeps only the part before its second '=', and a value cannot
			// contain '&'.
			foreach (string pairString in text.Substring(2, text.Length - 4).Split('&'))
			{
				string[] pair = pairString.Split('=');
				values[pair[0]] = pair[1];
			}

			button.Content = values["text"].Replace("\x00A0", " ");
			button.Style = LinkStyle;

			// Looks up a public instance property named by "name" on the catalog's runtime type;
			// the lookup happens once here, while the Uri is read on each click.
			System.Reflection.PropertyInfo linkProperty = _externalLinkCatalog
				.GetType()
				.GetProperty(values["name"]);

			if (linkProperty == null)
			{
				// With no such property, the name itself is parsed as the URI on each click.
				button.Click += (sender, args) =>
				{
					_browserService.OpenUrl(new Uri(values["name"]));
				};
			}
			else
			{
				button.Click += (sender, args) =>
				{
					_browserService.OpenUrl((Uri) linkProperty.GetValue(_externalLinkCatalog, null));
				};
			}

			return button;
		}
	}
}
