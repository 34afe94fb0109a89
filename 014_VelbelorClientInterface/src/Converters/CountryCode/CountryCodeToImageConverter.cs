/*
 * Maps a bound country code to a flag resource from the application's resource dictionary, and
 * returns itself so it can be used directly as a XAML markup extension. The code is lower-cased,
 * "fastest" gets its own key, and other codes are cut to two letters to build "{code}_Flag"; blank
 * input or a missing resource yields Binding.DoNothing.
 */
namespace Velbelor.Client.Interface.Converters.CountryCode;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Vpn.Client.Services.VirtualLocation;

/// <summary>Country code to image converter.</summary>
public sealed class CountryCodeToImageConverter : MarkupExtension, IValueConverter
{
    /// <inheritdoc />
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value leaves this null, which the blank check below then catches.
        string countryCode = value?.ToString().ToLower(culture: CultureInfo.InvariantCulture);

        if (string.IsNullOrWhiteSpace(countryCode))
        {
            return Binding.DoNothing;
        }

        if (countryCode.Equals(value: "fastest", comparisonType: StringComparison.OrdinalIgnoreCase))
        {
            return Application.Current.Resources["Flag_fastest"] ?? Binding.DoNothing;
        }

        if (countryCode.Length > 2)
        {
            // For example, "US-East" becomes "us-east", then "us", and the lookup uses "us_Flag".
            countryCode = countryCode.Substring(startIndex: 0, length: 2);
        }

        return Application.Current.Resources[$"{countryCode}_Flag"] ?? Binding.DoNothing;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
