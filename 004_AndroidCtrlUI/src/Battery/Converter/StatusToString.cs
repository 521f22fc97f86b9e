/*
 * Binding converter that turns an integer battery status code into a localized text. Codes 1
 * through 5 go to Helper.GetString with the prefix "battery_status_" and the code. Zero, values
 * above 5, a non-int or null give the "general_unknown" text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Battery.Converter;

[ValueConversion(typeof(int), typeof(string))]
public class StatusToString : IValueConverter
{
    private static StatusToString? _instance;
    /// <summary>
    /// Shared instance, created on the first access and reused after that.
    /// </summary>
    public static StatusToString Instance => _instance ?? (_instance = new StatusToString());

    #region IValueConverter

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int i && i is > 0 and <= 5)
        {
            return Helper.GetString("battery_status_", i);
        }

        return Helper.GetString("general_unknown");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw ExFactory.NotSupported("Cannot convert back");

    #endregion
}
