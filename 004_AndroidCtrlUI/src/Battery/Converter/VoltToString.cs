/*
 * Binding converter that formats a voltage as a string with three decimals and the suffix " V". It
 * uses the current culture, not the culture argument, so 3.8 becomes "3.800 V", or "3,800 V" under
 * a German culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AndroidCtrl.Internal;

namespace AndroidCtrlUI.Battery.Converter;

[ValueConversion(typeof(double), typeof(string))]
public sealed class VoltToString : IValueConverter
{
    private static VoltToString? _instance;
    public static VoltToString Instance => _instance ?? (_instance = new VoltToString());

    #region IValueConverter

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not double d)
        {
            // Any value that is not a double, including null or a boxed int, is shown as zero
            // volts.
            return "0 V";
        }

        return d.ToString("0.000", CultureInfo.CurrentCulture) + " V";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw ExFactory.NotSupported("Cannot convert back");

    #endregion
}
