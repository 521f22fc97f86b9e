/*
 * Turns a file type string into a display label. A leading dot is stripped when more follows. The
 * single characters -, b, c, d, l, p and s and a few known extensions get a localized string of
 * their own. Image extensions become the upper-case extension joined by a hyphen to an image
 * label. Anything else is joined the same way to the "stringconverter_-" label. Input that is not
 * a string, or is empty, gives an empty string.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using FtpCtrl.Internal;

namespace FtpCtrlUI.XTools.Converter
{
    [ValueConversion(typeof(String), typeof(String))]
    public class FSTypeToString : IValueConverter
    {
        private static FSTypeToString _instance;

        public static FSTypeToString Instance
        {
            get
            {
                return _instance ?? (_instance = new FSTypeToString());
            }
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is String type && !String.IsNullOrEmpty(type))
            {
                // A lone "." is kept as it is and falls through to the last branch, giving ".-"
                // followed by that label.
                if (type.StartsWith(".", StringComparison.Ordinal) && type.Length > 1)
                {
                    type = type.Substring(1, type.Length - 1);
                }

                if (Regex.Match(type, @"^(-|b|c|d|l|p|s)$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
                {
                    return Internal.Helper.GetString("stringconverter_", type);
                }
                else if (Regex.Match(type, @"^(bat|exe|dll|lnk|pdf|rtf|xml)$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
                {
                    return Internal.Helper.GetString("stringconverter_", type);
                }
                else if (Regex.Match(type, @"^(bmp|gif|jpeg|jpg|png)$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
                {
                    // For example, ".png" becomes "PNG-" followed by the image label.
                    return String.Join('-', new String[] { type.ToUpperInvariant(), Internal.Helper.GetString("stringconverter_image") });
                }
                else
                {
                    // For example, ".txt" becomes "TXT-" plus the same string that the "-" type
                    // code gets.
                    return String.Join('-', new String[] { type.ToUpperInvariant(), Internal.Helper.GetString("stringconverter_-") });
                }
            }

            return String.Empty;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw ExFactory.NotSupported("Cannot convert back");
        }
    }
}
