/*
 * Holds WPF binding converters, each with a shared Instance created on first read. All but
 * ReverseBool are one-way and throw on ConvertBack. They turn booleans into localized yes or no
 * text, file-system item types into icons and display names, and number strings into substrings by
 * a chosen layout. They also map null or numeric values to Visibility.
 */
using AndroidCtrlUI.Internal;
using AndroidCtrlUI.Sideload;
using AndroidCtrl.Internal;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AndroidCtrlUI.XTools.Converter
{
	[ValueConversion(typeof(Boolean), typeof(String))]
	public class BoolToYesNo : IValueConverter
	{
		private static BoolToYesNo _instance;
		public static BoolToYesNo Instance => _instance ?? (_instance = new BoolToYesNo());
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Only a boxed true gives the yes string. Null and any non-Boolean give no.
			return value is Boolean b && b
				? Helper.GetString("general_yes")
				: Helper.GetString("general_no");
		}
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw ExFactory.NotSupported("Cannot convert back");
		}
	}

	public class FSItemToBitmapSource : IMultiValueConverter
	{
		private static FSItemToBitmapSource _instance;
		public static FSItemToBitmapSource Instance => _instance ?? (_instance = new FSItemToBitmapSource());
		/// <summary>
		/// Expects [ElementType, file type, optional link flag]; a set link flag shows a file with
		/// the link overlay. Returns null if there are fewer than two values, the type is empty, or
		/// the first value is not an ElementType.
		/// </summary>
		public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
		{
			if (values != null && values.Length >= 2)
			{
				if (values[1] is String ftype && !String.IsNullOrEmpty(ftype))
				{
					// The third value is read through ToString and Boolean.TryParse, and an
					// unparsable value falls back to the plain icon. The link flag only changes
					// File. For example, a Directory with true keeps the Directory icon.
					if (values[0] is SharedUI.Explorer.ElementType type)
						return values.Length == 3 && Boolean.TryParse(values[2].ToString(), out Boolean link)
							? Helper.GetIcon(link && type == SharedUI.Explorer.ElementType.File ? SharedUI.Explorer.ElementType.File_Link : type, ftype, true)
							: Helper.GetIcon(type, ftype, true);
				}
			}
			return null;
		}
		public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
		{
			throw ExFactory.NotSupported("Cannot convert back");
		}
	}

	[ValueConversion(typeof(String), typeof(String))]
	public class FSTypeToString : IValueConverter
	{
		private static FSTypeToString _instance;
		public static FSTypeToString Instance => _instance ?? (_instance = new FSTypeToString());
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			if (value is String t && !String.IsNullOrEmpty(t))
			{
				// A leading dot is stripped only when something follows it, so ".apk" becomes
				// "apk" while "." stays as is.
				if (t.StartsWith('.') && t.Length > 1)
					t = t[1..];
				// Single-letter types, sdcard, mount and the listed extensions get a localized
				// name looked up with the prefix and the type, matched without regard to case.
				if (Regex.Match(t, "^(-|b|c|d|l|p|s|sdcard|mount)$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
					return Helper.GetString("stringconverter_", t);
				else if (Regex.Match(t, "^(bat|exe|dll|lnk|pdf|rtf|xml)$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
					return Helper.GetString("stringconverter_", t);
				else if (Regex.Match(t, "^(bmp|gif|jpeg|jpg|png)$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
					return t.ToUpperInvariant() + "-" + Helper.GetString("stringconverter_image");
				else if (String.IsNullOrEmpty(t))
					return Helper.GetString("stringconverter_-");
				// Any other type, such as ".txt", becomes "TXT-" followed by the generic string. A
				// non-string or empty value returns null instead.
				return t.ToUpperInvariant() + "-" + Helper.GetString("stringconverter_-");
			}
			return null;
		}
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw ExFactory.NotSupported("Cannot convert back");
		}
	}

	public class ImeiToPart : IMultiValueConverter
	{
		/// <summary>
		/// Each entry is a start index and a length into the number string. The cd and svn entries
		/// both start at 14. A 15-character number ends with a one-character cd, and a 17-character
		/// one has a two-character svn at 14 and 15.
		/// </summary>
		private static readonly Dictionary<String, Int32[]> LayoutV1 = new Dictionary<String, Int32[]>()
		{
			{ "tac", new Int32[] { 0, 6 } },
			{ "fac", new Int32[] { 6, 2 } },
			{ "sn", new Int32[] { 8, 6 } },
			{ "cd", new Int32[] { 14, 1 } },
			{ "svn", new Int32[] { 14, 2 } }
		};
		private static readonly Dictionary<String, Int32[]> LayoutV2 = new Dictionary<String, Int32[]>()
		{
			{ "rbi", new Int32[] { 0, 2 } },
			{ "tac", new Int32[] { 2, 6 } },
			{ "sn", new Int32[] { 8, 6 } },
			{ "cd", new Int32[] { 14, 1 } },
			{ "svn", new Int32[] { 14, 2 } }
		};

		private static ImeiToPart _instance;
		public static ImeiToPart Instance => _instance ?? (_instance = new ImeiToPart());

		public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
		{
			if (values != null && values.Length == 3)
			{
				if (values[0] is String nr && values[1] is String part && values[2] is String type)
				{
					// The type must be exactly "v1" or "v2", and the part must be a key of that
					// layout. Both comparisons are case-sensitive.
					if ((type == "v1" && LayoutV1.ContainsKey(part)) || (type == "v2" && LayoutV2.ContainsKey(part)))
					{
						// The svn part needs exactly 17 characters, and every other part needs at
						// least 15.
						if ((part != "svn" && nr.Length >= 15)
							|| (part == "svn" && nr.Length == 17))
						{
							// In a 17-character number, cd is read two places later. For v1, that
							// is Substring(16, 1), the last character, instead of Substring(14,
							// 1).
							if (nr.Length == 17 && part == "cd")
								return type == "v1"
									? nr.Substring(LayoutV1[part][0] + 2, LayoutV1[part][1])
									: nr.Substring(LayoutV2[part][0] + 2, LayoutV2[part][1]);
							// For example, "123456789012345" gives "123456" for v1 tac, "12" for
							// v2 rbi and "345678" for v2 tac.
							return type == "v1"
								? nr.Substring(LayoutV1[part][0], LayoutV1[part][1])
								: nr.Substring(LayoutV2[part][0], LayoutV2[part][1]);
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

	[ValueConversion(typeof(Nullable), typeof(Visibility))]
	public class NULLToVisibility : IValueConverter
	{
		private static NULLToVisibility _instance;
		public static NULLToVisibility Instance => _instance ?? (_instance = new NULLToVisibility());
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Only null collapses the element. Anything else, including an empty string or false,
			// stays visible.
			return value == null ? Visibility.Collapsed : Visibility.Visible;
		}
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw ExFactory.NotSupported("Cannot convert back");
		}
	}

	[ValueConversion(typeof(Int64), typeof(Visibility))]
	public class NumberToVisibility : IValueConverter
	{
		private static NumberToVisibility _instance;
		public static NumberToVisibility Instance => _instance ?? (_instance = new NumberToVisibility());
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// The value is formatted as text and parsed as a whole Int64, and only results above
			// zero are visible. For example, 5 or "5" shows the element, while 0, -1, "2.5" or
			// "abc" collapse it.
			return value != null && Int64.TryParse($"{value}", out var v) && v > 0
				? Visibility.Visible
				: Visibility.Collapsed;
		}
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw ExFactory.NotSupported("Cannot convert back");
		}
	}

	[ValueConversion(typeof(Boolean), typeof(Boolean))]
	public class ReverseBool : IValueConverter
	{
		private static ReverseBool _instance;
		public static ReverseBool Instance => _instance ?? (_instance = new ReverseBool());
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// A non-Boolean gives false in both directions, so null is not inverted to true.
			return value is Boolean b ? !b : false;
		}
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return value is Boolean b ? !b : false;
		}
	}
}
