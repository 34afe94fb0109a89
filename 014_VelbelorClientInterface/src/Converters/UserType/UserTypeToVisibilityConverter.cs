namespace Velbelor.Client.Interface.Converters.UserType;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Vpn.Client.Services.Subscription;

/// <summary>
/// The converter class between UserType value and Visibility value
/// </summary>
/// <seealso cref="System.Windows.Markup.MarkupExtension" />
/// <seealso cref="System.Windows.Data.IValueConverter" />
[ValueConversion(typeof(UserType), typeof(Visibility))]
public sealed class UserTypeToVisibilityConverter : MarkupExtension, IValueConverter
{
    /// <summary>Gets or sets the free visibility.</summary>
    public Visibility FreeVisibility { get; set; } = Visibility.Visible;

    /// <summary>Gets or sets the premium visibility.</summary>
    public Visibility PremiumVisibility { get; set; } = Visibility.Collapsed;

    /// <summary>
    /// Returns an object that is provided as the value of the target property for this markup extension.
    /// </summary>
    /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
    /// <returns>
    /// The object value to set on the property where the extension is applied.
    /// </returns>
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    /// <summary>
    /// Modifies the source data before passing it to the target for display in the UI.
    /// </summary>
    /// <param name="value">The source data being passed to the target.</param>
    /// <param name="targetType">The <see cref="T:System.Type" /> of data expected by the target dependency property.</param>
    /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
    /// <param name="culture">The culture of the conversion.</param>
    /// <returns>
    /// The value to be passed to the target dependency property.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is UserType userType)
        {
            // Any value other than Free, including Premium and any further enum members, maps to
            // PremiumVisibility.
            return userType == UserType.Free ? FreeVisibility : PremiumVisibility;
        }

        // Null or non-UserType input leaves the target property unchanged rather than forcing a
        // visibility.
        return Binding.DoNothing;
    }

    /// <summary>
    /// Modifies the target data before passing it to the source object.  This method is called only in <see cref="F:System.Windows.Data.BindingMode.TwoWay" /> bindings.
    /// </summary>
    /// <param name="value">The target data being passed to the source.</param>
    /// <param name="targetType">The <see cref="T:System.Type" /> of data expected by the source object.</param>
    /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
    /// <param name="culture">The culture of the conversion.</param>
    /// <returns>
    /// The value to be passed to the source object.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
