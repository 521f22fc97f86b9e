using System;
using System.Globalization;
using System.Windows.Data;
using FtpCtrl.Internal;

namespace FtpCtrlUI.XTools.Converter
{
    public class FSItemToBitmapSource : IMultiValueConverter
    {
        private static FSItemToBitmapSource _instance;

        public static FSItemToBitmapSource Instance
        {
            get
            {
                return _instance ?? (_instance = new FSItemToBitmapSource());
            }
        }

        /// <summary>
        /// Needs values[0] as an ElementType and values[1] as a non-empty file name, otherwise
        /// returns null. An optional third value is parsed from its string form as the small-icon
        /// flag. True is used when that value is absent or unparsable.
        /// </summary>
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            if (values != null && values.Length >= 2)
            {
                if (values[1] is String filename && !String.IsNullOrEmpty(filename))
                {
                    if (values[0] is SharedUI.Explorer.ElementType type)
                    {
                        if (values.Length == 3 && Boolean.TryParse(values[2]?.ToString(), out Boolean small))
                        {
                            return Internal.Helper.GetIcon(type, filename, small);
                        }
                        else
                        {
                            return Internal.Helper.GetIcon(type, filename, true);
                        }
                    }
                }
            }

            return null;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw ExFactory.NotSupported("Cannot convert back");
        }
    }
}
