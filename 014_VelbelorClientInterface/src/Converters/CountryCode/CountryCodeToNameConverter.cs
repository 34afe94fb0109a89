/*
 * Turns a two-value multi-binding of country code and UserType into a display name, and returns
 * itself as the markup extension. The "fastest" entry shows "Smart" to Premium users and "Fastest"
 * to everyone else. Any other code goes through a shared resolver, and MaximalString shortens the
 * result when MaximumLength is set.
 */
namespace Velbelor.Client.Interface.Converters.CountryCode;

using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.VirtualLocation;

/// <summary>
/// Country code to name converter.
/// </summary>
public sealed class CountryCodeToNameConverter : MarkupExtension, IMultiValueConverter
{
    /// <summary>The singleton country name resolver instance.</summary>
    private static readonly ICountryNameResolver CountryNameResolver = new CountryNameResolver();
    /// <summary>
    /// This is zero by default, which leaves names at full length.
    /// </summary>
    private int m_maximumLength;

    /// <summary>Gets or sets the maximum length.</summary>
    public int MaximumLength
    {
        get { return m_maximumLength; }
        set { m_maximumLength = value; }
    }

    /// <inheritdoc />
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    /// <inheritdoc />
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values?.Length == 2 && values[0] is string countryCode && values[1] is UserType userType)
        {
            // An empty string also passes All, so both empty and whitespace-only codes fall
            // through to DoNothing.
            if (!countryCode.All(char.IsWhiteSpace))
            {
                return countryCode.Equals(value: "fastest", comparisonType: StringComparison.OrdinalIgnoreCase)
                    ? MaximalString(userType == UserType.Premium ? "Smart" : "Fastest")
                    : MaximalString(CountryNameResolver.Resolve(countryCode: countryCode));
            }
        }

        return Binding.DoNothing;
    }

    /// <inheritdoc />
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

    private string MaximalString(string text)
    {
        if (MaximumLength <= 0 || text.Length <= MaximumLength)
        {
            return text;
        }

        // This leaves room for the ellipsis: with MaximumLength 8, "United Kingdom" becomes
        // "Unite" plus "...", which is eight characters.
        return string.Concat(text.Substring(0, MaximumLength - "...".Length), "...");
    }
}
