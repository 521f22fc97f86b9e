/*
 * Binding converter that turns an integer battery health code into a localized text. Codes 1
 * through 7 go to Helper.GetString with the prefix "battery_health_" and the code. Any other
 * value, a non-int or null falls back to the "general_unknown" text. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Battery.Converter;

[ValueConversion(typeof(int), typeof(string))]
public class HealthToString : IValueConverter
{
    private static HealthToString? _instance;
    /// <summary>
    /// Shared instance, created on the first access and reused after that.
    /// </summary>
    public static HealthToString Instance => _instance ?? (_instance = new HealthToString());

    #region IValueConverter

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int i && i is > 0 and <= 7)
        {
            return Helper.GetString("battery_health_", i);
        }

        return Helper.GetString("general_unknown");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw ExFactory.NotSupported("Cannot convert back");

    #endregion
}
