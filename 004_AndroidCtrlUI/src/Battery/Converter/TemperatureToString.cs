/*
 * Binding converter that formats a battery temperature given in tenths of a degree Celsius. The UI
 * culture decides whether it is shown in Celsius or Fahrenheit; non-positive or non-int input
 * returns the number 0 rather than a string.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Data;
using AndroidCtrl.Internal;

namespace AndroidCtrlUI.Battery.Converter;

[ValueConversion(typeof(int), typeof(string))]
public sealed class TemperatureToString : IValueConverter
{
    private static TemperatureToString? _instance;
    public static TemperatureToString Instance => _instance ?? (_instance = new TemperatureToString());

    #region IValueConverter

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int i && i > 0)
        {
            // The pattern matches any culture name that contains "de", ignoring case. For example,
            // "de-DE" shows Celsius, so 305 becomes "30.50 °C".
            if (Regex.Match(Thread.CurrentThread.CurrentUICulture.ToString(), "de-*", RegexOptions.IgnoreCase).Success)
            {
                return (i / 10d).ToString("0.00", CultureInfo.InvariantCulture) + " °C";
            }

            // 32 °F + 0.18 °F * (temperature reading in 0.1 °C)
            return (i * 0.18 + 32).ToString("0.00", CultureInfo.InvariantCulture) + " °F";
        }

        return 0;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw ExFactory.NotSupported("Cannot convert back");

    #endregion
}
